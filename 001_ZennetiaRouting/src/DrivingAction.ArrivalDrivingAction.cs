/*
 * Distinguishes an arrival step from other driving actions by type alone; it adds no data and
 * passes every argument unchanged to DrivingAction.
 */
using System;
using Zennetia.GeoBase;

namespace Zennetia.Routing
{
    public class ArrivalDrivingAction : DrivingAction
    {
        public ArrivalDrivingAction(
            Distance distance,
            TimeSpan duration,
            string description,
            LatLon location,
            string street,
            DateTimeOffset timestamp,
            Heading heading)
            : base ( distance,  duration, description,   location,   street,   timestamp,   heading) {}
    }
}
