using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// A stop of an optimised route and when it is reached.
	/// </summary>
	[JSONSerializable]
	[Unobfuscated]
	public class OptimizedStop
	{
		[Serialize]
		RouteStop _routeStop;
		[Serialize]
		DateTime _arrivalTime;

		private OptimizedStop()
		{
		}

		internal OptimizedStop(RouteStop routeStop, DateTime arrivalTime)
		{
			_routeStop = routeStop;
			_arrivalTime = arrivalTime;
		}

		public RouteStop RouteStop
		{
			get { return _routeStop; }
		}

		/// <summary>When the stop is reached; DateTime.MinValue when unknown.</summary>
		public DateTime ArrivalTime
		{
			get { return _arrivalTime; }
		}
	}
}
