/*
 * One turn-by-turn instruction: distance, heading, text, location, street and timestamp, plus an
 * obsolete duration.
 */
using System;

namespace Zennetia.Routing
{
	public interface IDrivingAction
	{
		Distance Distance { get; }
		[Obsolete("Marked for removal from this interface in the next major release")]
		TimeSpan Duration { get; }
		Heading Heading { get; }
		string Description { get; }
		Zennetia.GeoBase.LatLon Location { get; }
		string Street { get; }
		DateTimeOffset Timestamp { get; }
	}
}
