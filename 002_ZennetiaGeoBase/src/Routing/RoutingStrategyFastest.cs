/*
 * Wraps a native "fastest" routing strategy, which is created only when first needed, and exposes
 * its turn-penalty settings. The constructor sets the U-turn penalty to 80 seconds and pushes it
 * to native code at once, which also creates the native handle through UnmanagedStrategy. The
 * U-turn setter passes each change to the handle, while the crossing and traffic-signal setters
 * only store fields. Values other than the free defaults go through the license check before they
 * are stored.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	[JSONSerializable]
	public class RoutingStrategyFastest : RoutingStrategy, IDisposable
	{
		protected const uint DefaultUTurnPenaltySeconds=80;
		protected const uint UTurnPenaltyFor_3_9_1AndBelow = 20;

		/// <summary>
		/// Native handle, zero until UnmanagedStrategy is first read and again after Dispose.
		/// </summary>
		IntPtr unmanagedStrategy = IntPtr.Zero;
		public RoutingStrategyFastest()
		{
			_uTurnPenaltySeconds = DefaultUTurnPenaltySeconds;
			ApplyCurrentUTurnPenalty();
		}


		internal override IntPtr UnmanagedStrategy {
			get {
				if(unmanagedStrategy == IntPtr.Zero){
					unmanagedStrategy = RoutingInterop.RoutingUnmanagedStrategyFastest();
				}
				return unmanagedStrategy;
			}
		}

		void ApplyCurrentUTurnPenalty()
		{
			// Seconds are scaled by 100 before the native call, so the default 80 is sent as 8000.
			RoutingInterop.RoutingStrategySetUTurnPenalty(UnmanagedStrategy, _uTurnPenaltySeconds * 100);
		}

		/// <summary>
		/// Penalty applied to U-turns made on the route. Default is 80 seconds.
		/// Range is 0-300 seconds; values other than 20 or 80 seconds require a license
		/// that allows turn penalties.
		/// 20 seconds is used when in backwards compatibility mode for Engine versions up to 3.9.1.
		/// </summary>
		[Serialize]
		[OptionalMember]
		public TimeSpan UTurnPenalty {
			get { return TimeSpan.FromSeconds(_uTurnPenaltySeconds); }
			set {
				// Both ends are inclusive, so exactly 300 seconds is accepted.
				if(value.TotalSeconds > 300 || value.TotalSeconds < 0){
					throw new ArgumentOutOfRangeException("The timespan supplied should be greater or equal to zero and less than five minutes.");
				}

				// The license check below uses the rounded value, so 80.3 seconds rounds to 80 and
				// needs no check.
				var newValue = (uint)Math.Round(value.TotalSeconds);

				if (newValue != DefaultUTurnPenaltySeconds && newValue != UTurnPenaltyFor_3_9_1AndBelow)
				{
					GeoBaseLicense.CheckCanUseTurnPenalties();
				}

				_uTurnPenaltySeconds = newValue;
				ApplyCurrentUTurnPenalty();
			}
		}
		[Serialize]
		[OptionalMember]
		public TimeSpan CrossingTurnPenalty {
			get { return TimeSpan.FromSeconds(crossingTurnPenaltySeconds); }
			set {
				if(value.TotalSeconds > 300 || value.TotalSeconds < 0){
					throw new ArgumentOutOfRangeException("The timespan supplied should be greater or equal to zero and less than five minutes.");
				}

				uint newValue = (uint)Math.Round(value.TotalSeconds);

				// Any nonzero rounded penalty needs the license, while 0.4 seconds rounds to 0 and
				// passes without it.
				if (newValue > 0)
				{
					GeoBaseLicense.CheckCanUseTurnPenalties();
				}

				crossingTurnPenaltySeconds = newValue;
			}
		}

		[Serialize]
		[OptionalMember]
		public bool CrossAtTrafficSignalsUnpenalized
		{
			get { return freeTrafficSignalCrossing; }
			set
			{
				// Only switching signal crossings to penalized needs the license.
				if (value == false)
				{
					GeoBaseLicense.CheckCanUseTurnPenalties();
				}

				freeTrafficSignalCrossing = value;
			}
		}

		public override int GetHashCode() {
			// Mixes the three penalty settings into the base hash, multiplying by 17 before each
			// one.
			int hash = base.GetHashCode();
			hash *= 17;
			hash += UTurnPenalty.TotalSeconds.GetHashCode();
			hash *= 17;
			hash += CrossingTurnPenalty.TotalSeconds.GetHashCode();
			hash *= 17;
			hash += CrossAtTrafficSignalsUnpenalized.GetHashCode();
			return hash;
		}



		void Dispose(bool disposing)
		{
			// Resetting the handle to zero makes a second Dispose call a no-op instead of deleting
			// the handle twice.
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
		~RoutingStrategyFastest()
		{
			Dispose(false);
		}

	}
}
