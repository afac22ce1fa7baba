using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	[JSONSerializable]
	public class RoutingStrategyShortest : RoutingStrategy, IDisposable
	{
		IntPtr unmanagedStrategy = IntPtr.Zero;
		public RoutingStrategyShortest()
		{
		}

		/// <summary>
		/// Costs are distances in meters, not travel times.
		/// </summary>
		public override RouteCostUnits CostUnits {
			get {
				return RouteCostUnits.Meters;
			}
		}


		internal override IntPtr UnmanagedStrategy {
			get {
				// Creation is lazy; reading this after Dispose creates a new native strategy.
				if(unmanagedStrategy == IntPtr.Zero){
					unmanagedStrategy = RoutingInterop.RoutingUnmanagedStrategyShortest();
				}
				return unmanagedStrategy;
			}
		}

		/// <summary>
		/// This property is used to activate densification of the route.
		/// If activated, intermediate nodes will be split into segments.
		/// This property is used to mimic the behavior of 3.9.1 or before.
		/// </summary>
		public bool EnhanceRoute
		{
			get
			{
				return EnhancedShortestRouting;
			}
			set
			{
				EnhancedShortestRouting = value;
			}
		}

		/// <summary>
		/// The pointer is reset to Zero, so a second call deletes nothing.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (unmanagedStrategy != IntPtr.Zero)
			{
				RoutingInterop.RoutingDeleteStrategy(unmanagedStrategy);
				unmanagedStrategy = IntPtr.Zero;
			}

			GC.SuppressFinalize(this);
		}

		public override void Dispose()
		{
			Dispose(true);
		}
		~RoutingStrategyShortest()
		{
			Dispose(false);
		}
	}
}
