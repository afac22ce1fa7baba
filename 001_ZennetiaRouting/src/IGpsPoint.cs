/*
 * GPS fix contract with location, time, heading and speed. A derived variant adds the odometer
 * change.
 */
using Zennetia.GeoBase;

namespace Zennetia.Routing
{
	public interface IGpsPoint
	{
		LatLon Location { get; }
		System.DateTimeOffset Timestamp { get; }
		Heading Heading { get; }
		Speed Speed { get; }
	}

	public interface IGpsPointWithDeltaOdometer : IGpsPoint
	{
		Distance DeltaOdometer { get; }
	}
}
