/*
 * Converts the engine's turn-by-turn directions into driving actions with absolute timestamps. The
 * sequence overload walks the directions in order and feeds each action's timestamp in as the
 * start of the next, so timestamps accumulate along the route. The single-direction overload
 * converts distance and heading, then picks an arrival, departure or plain action from the
 * direction's flags.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Routing.GeoBase
{
	internal class DrivingActionMarshaller
	{
		public IEnumerable<IDrivingAction> FromGeoBase(IEnumerable<Direction> gbDirections, DateTimeOffset timestamp)
		{
			// Each direction's Time is added to the previous action's timestamp, not to the route
			// start. For example, start T with Times of 5 min and 3 min gives T+5 min and T+8 min.
			// The result is a fully built list.
			var previousTimestamp = timestamp;
			var netDrivingActions = new List<IDrivingAction>();

			foreach (var gbDirection in gbDirections)
			{
				var netDrivingAction = FromGeoBase(gbDirection, previousTimestamp);
				previousTimestamp = netDrivingAction.Timestamp;
				netDrivingActions.Add(netDrivingAction);
			}
			return netDrivingActions;
		}

		public IDrivingAction FromGeoBase(Direction gbDirection, DateTimeOffset directionStartTimestamp)
		{
			var distance = new DistanceMarshaller().FromGeoBase(gbDirection.Distance);
			var heading = FromGeoBase(gbDirection.Heading);
			Heading netHeading = null;

			// Compass directions without a case map to null, and the action then carries no
			// heading.
			if (heading != null)
			{
				netHeading = new Heading((Compass) heading);
			}

			// Arrival is tested before departure, so a direction flagged as both becomes an
			// arrival action.
			if (gbDirection.IsArrival)
			{
				return
					new ArrivalDrivingAction(distance,
							gbDirection.Duration,
							gbDirection.Instructions,
							gbDirection.Location,
							gbDirection.Street,
							directionStartTimestamp.Add(gbDirection.Time),
							netHeading);
			}

			if (gbDirection.IsDeparture)
			{
				return
					new DepartureDrivingAction(distance,
							gbDirection.Duration,
							gbDirection.Instructions,
							gbDirection.Location,
							gbDirection.Street,
							directionStartTimestamp.Add(gbDirection.Time),
							netHeading);
			}

				return
					new DrivingAction(distance,
							gbDirection.Duration,
							gbDirection.Instructions,
							gbDirection.Location,
							gbDirection.Street,
							directionStartTimestamp.Add(gbDirection.Time),
							netHeading);
		}

		static Compass? FromGeoBase(Direction.CompassDirection compassDirection)
		{
			switch (compassDirection)
			{
				case Direction.CompassDirection.EAST:
					return Compass.EAST;
				case Direction.CompassDirection.NORTH:
					return Compass.NORTH;
				case Direction.CompassDirection.NORTHEAST:
					return Compass.NORTHEAST;
				case Direction.CompassDirection.NORTHWEST:
					return Compass.NORTHWEST;
				case Direction.CompassDirection.SOUTH:
					return Compass.SOUTH;
				case Direction.CompassDirection.SOUTHEAST:
					return Compass.SOUTHEAST;
				case Direction.CompassDirection.SOUTHWEST:
					return Compass.SOUTHWEST;
				case Direction.CompassDirection.WEST:
					return Compass.WEST;
				default:
					return null;
			}
		}
	}
}
