/*
 * RoutingProfile keeps one road speed for each functional class (1–6) and speed category (1–8) in
 * a 48-entry array held in miles per hour. It also holds a native profile handle obtained from
 * RoutingInterop. Most constructors create the handle first and then assign the array through the
 * mph setter, which calls SetSpeed for each cell, so the native profile receives every speed. The
 * handle is freed by Dispose or the finalizer, and UnmanagedProfile creates a default handle
 * whenever none is held.
 */
using System;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Util;


namespace Zennetia.GeoBase.Routing
{
    /// <summary> A collection structure for functional class and speed category specific routing attributes.
    /// Use to specify speed values and other vehicle specific information.</summary>
    [JSONSerializable]
    public class RoutingProfile : IDisposable
    {
        //Destructor
        ~RoutingProfile()
        {
            Dispose(false);
        }

        /// <summary>
        /// Product of the two counts below: 6 × 8 = 48, the length of the defaults table and of
        /// m_mph.
        /// </summary>
        internal const int NumberOfSupportedSpeedCategories = 8;
        internal const int NumberOfSupportedFunctionalClasses = 6;
        internal const int NumberOfRoutingProfileEntries = NumberOfSupportedFunctionalClasses * NumberOfSupportedSpeedCategories;

        /// <summary>
        /// One row per functional class, eight speed-category values each, read in miles per hour
        /// by the parameterless constructor.
        /// </summary>
        private static readonly double[] defaults = new double[48] {
                                                                       85, 65, 50, 40, 35, 25, 20, 5,
                                                                       85, 65, 50, 40, 35, 25, 20, 5,
                                                                       85, 65, 50, 40, 35, 25, 20, 5,
                                                                       85, 65, 50, 40, 35, 25, 10, 5,
                                                                       85, 65, 50, 40, 35, 25, 10, 5,
                                                                       85, 65, 50, 40, 35, 25, 10, 5
                                                                   };
        /// <summary>
        /// Zero means no native profile is held; Dispose and UnmanagedProfile both test for it.
        /// </summary>
        private IntPtr unmanagedProfile = IntPtr.Zero;

		//buffer for speeds in miles per hour
		private double[] m_mph = new double[NumberOfRoutingProfileEntries];

        public RoutingProfile()
			: this(default(VehicleSpec), defaults, SpeedUnit.MilesPerHour)
		{
		}

        /// <summary> Constructor that defaults to Miles per Hour. </summary>
        [Obsolete("Use RoutingProfile(VehicleSpec vehicleSpec, double[] speeds, SpeedUnit units)")]
        public RoutingProfile(double[] speeds, SpeedUnit units)
			: this(speeds, units, false)
		{
		}

		[Obsolete("Use RoutingProfile(VehicleSpec vehicleSpec, double[] speeds, SpeedUnit units, bool useAllSupers)")]
		internal RoutingProfile(double[] speeds, SpeedUnit units, bool useAllSupers)
		{
			// The handle is created before mph is assigned because SetSpeed uses UnmanagedProfile,
			// which would otherwise create a separate default handle.
			unmanagedProfile = RoutingInterop.RoutingUnmanagedProfile(useAllSupers);

			// The setter pushes each converted speed into the native profile through SetSpeed, so
			// speeds must hold at least 48 entries in GetIndex order.
			mph = ArrayUtils.ConvertAll(speeds, delegate(double speed)
													{
														return MathUtil.ConvertUnits(speed, units, SpeedUnit.MilesPerHour);
													});
        }

		public RoutingProfile(VehicleSpec vehicleSpec, double[] speeds, SpeedUnit units) : this(vehicleSpec, speeds, units, false)
        { }

		internal RoutingProfile(VehicleSpec vehicleSpec, double[] speeds, SpeedUnit units, bool useAllSupers)
		{
			unmanagedProfile = RoutingInterop.RoutingUnmanagedProfileWithVehicleSpec(vehicleSpec, useAllSupers);

			mph = ArrayUtils.ConvertAll(speeds, delegate (double speed)
			{
				return MathUtil.ConvertUnits(speed, units, SpeedUnit.MilesPerHour);
			});

            // After the per-cell updates, the whole table is also handed to the native profile at
            // once in kilometres per hour.
            var kmh = ArrayUtils.ConvertAll(speeds, delegate (double speed)
            {
                return MathUtil.ConvertUnits(speed, units, SpeedUnit.KilometersPerHour);
            });

			RoutingInterop.RoutingUnmanagedProfileSetSpeedsKmh(unmanagedProfile, kmh);
		}


		/// <summary>
		/// Writes m_mph directly, bypassing the setter, so nothing is sent to the supplied native
		/// handle; its speeds are taken as already set.
		/// </summary>
		internal RoutingProfile(double[] speeds, SpeedUnit units, IntPtr unmanaged)
		{
			unmanagedProfile = unmanaged;
			m_mph = ArrayUtils.ConvertAll(speeds, delegate(double speed)
													{
														return MathUtil.ConvertUnits(speed, units, SpeedUnit.MilesPerHour);
													});
		}

		/// <summary> Manually release unmanaged resources. </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool disposing)
        {
            // Clearing the handle after deletion means a second call, or the finalizer after an
            // explicit Dispose, deletes nothing twice.
            if (unmanagedProfile != IntPtr.Zero)
            {
                RoutingInterop.RoutingDeleteProfile(unmanagedProfile);
                unmanagedProfile = IntPtr.Zero;
            }
			// Once the handle is released, the finalizer has nothing left to do.
			GC.SuppressFinalize(this);
        }

		/// <summary> Change the speed for a particular functional class and speed category </summary>
		public void SetSpeed(int speedCat, int funcClass, double speed, SpeedUnit units)
		{
			RoutingStrategy.CheckFunctionalClass(funcClass);
			RoutingStrategy.CheckSpeedCategory(speedCat);
			// Both the managed buffer and the native profile receive the value in miles per hour.
			speed = MathUtil.ConvertUnits(speed, units, SpeedUnit.MilesPerHour);
			m_mph[GetIndex(speedCat, funcClass)] = speed;
            RoutingInterop.RoutingProfileSetSpeed(UnmanagedProfile, (uint)speedCat, (uint)funcClass, speed);
        }

        /// <summary>
        /// Marked for serialisation, so the speeds are exposed as the 48 mph values.
        /// </summary>
        [Serialize]
        private double[] mph
        {
            get { return m_mph; }
            set
            {
                // Both loops are 1-based to match GetIndex, which subtracts one from each.
                for (int fc = 1; fc <= NumberOfSupportedFunctionalClasses; ++fc)
                {
                    for (int sc = 1; sc <= NumberOfSupportedSpeedCategories; ++sc)
                    {
                        SetSpeed(sc, fc, value[GetIndex(sc, fc)], SpeedUnit.MilesPerHour);
                    }
                }
            }
        }

		/// <summary> Obtain the speed for a particular functional class and speed category </summary>
		public double GetSpeed(int speedCat, int funcClass, SpeedUnit units)
		{
			// GetIndex validates both arguments, so an out-of-range class or category is rejected
			// before the array is read.
			return MathUtil.ConvertUnits(mph[GetIndex(speedCat, funcClass)], SpeedUnit.MilesPerHour, units);
		}

		internal static int GetIndex(int speedCat, int funcClass)
		{
			RoutingStrategy.CheckFunctionalClass(funcClass);
			RoutingStrategy.CheckSpeedCategory(speedCat);
			// Row-major by functional class: speedCat 3 and funcClass 2 give (2 − 1) × 8 + 3 − 1 =
			// 10.
			return ((funcClass - 1) * 8) + speedCat - 1;
		}

		internal IntPtr UnmanagedProfile
		{
			get
			{
				// A profile built without a handle, or already disposed, gets a default native
				// profile here on first use.
				if (unmanagedProfile == IntPtr.Zero)
				{
					unmanagedProfile = RoutingInterop.RoutingUnmanagedProfile(false);
				}
				return unmanagedProfile;
			}
		}

    }
}
