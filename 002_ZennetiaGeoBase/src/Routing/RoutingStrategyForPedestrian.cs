/*
 * Wraps a native pedestrian routing strategy that ignores driving direction and constraints,
 * measures cost in meters, always allows U-turns and skips illegal-maneuver checks. The native
 * handle is created on first read of UnmanagedStrategy and released by Dispose or the finalizer.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	[JSONSerializable]
	public class RoutingStrategyForPedestrian : RoutingStrategy, IDisposable
	{
		IntPtr unmanagedStrategy = IntPtr.Zero;

		public RoutingStrategyForPedestrian()
		{
			m_ignoreDrivingDirection = true;
			m_ignoreConstraints = true;
		}

		public override RouteCostUnits CostUnits
		{
			get
			{
				return RouteCostUnits.Meters;
			}
		}

		internal override IntPtr UnmanagedStrategy
		{
			get
			{
				if (unmanagedStrategy == IntPtr.Zero)
				{
					unmanagedStrategy = RoutingInterop.RoutingUnmanagedStrategyForPedestrian();
				}
				return unmanagedStrategy;
			}
		}

		/// <summary>
		/// Returns true whether or not the road is a dead end.
		/// </summary>
		internal override bool AllowUTurn(bool isDeadend)
		{
			return true;
		}

		internal override bool CheckIllegalManeuvers
		{
			get
			{
				return false;
			}
		}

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
		~RoutingStrategyForPedestrian()
		{
			Dispose(false);
		}

	}
}
