/*
 * Converts one GPS fix into an engine route stop with heading in degrees, speed in knots and whole
 * seconds since the previous fix, truncated toward zero.
 */
using System;
using Zennetia.GeoBase;

namespace Zennetia.Routing.GeoBase
{
	internal class GpsPointMarshaller
	{
		public Zennetia.GeoBase.RouteStop ToGeoBase(IGpsPoint gpsPoint, DateTimeOffset previousTimestamp)
		{
			var netDuration = (int) (gpsPoint.Timestamp - previousTimestamp).TotalSeconds;
			return new Zennetia.GeoBase.RouteStop(gpsPoint.Location)
			{
				TimeSincePreviousStop = netDuration,
				Heading = (float) gpsPoint.Heading.Degrees,
				Speed = (float) gpsPoint.Speed.Knots,
			};
		}
	}
}
