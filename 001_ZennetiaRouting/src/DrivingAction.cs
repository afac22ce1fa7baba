/*
 * Defines one step of driving directions: how far and how long it runs, its text, location,
 * street, time and heading, with field-by-field value equality. DepartureDrivingAction here, and
 * ArrivalDrivingAction in its own file, subclass it without adding fields, so the runtime type is
 * the only thing that sets them apart.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.Routing.Internal;

namespace Zennetia.Routing
{
    public class DepartureDrivingAction : DrivingAction
    {
        public DepartureDrivingAction(
            Distance distance,
            TimeSpan duration,
            string description,
            LatLon location,
            string street,
            DateTimeOffset timestamp,
            Heading heading)
            : base(distance, duration, description, location, street, timestamp, heading)
        {
        }
    }
    public class DrivingAction : IDrivingAction
    {
        public DrivingAction(
            Distance distance,
            TimeSpan duration,
            string description,
            LatLon location,
            string street,
            DateTimeOffset timestamp,
            Heading heading)
        {
            Distance = distance;
            Duration = duration;
            Description = description;
            Location = location;
            Street = street;
            Timestamp = timestamp;
            Heading = heading;
        }

        public Distance Distance { get; private set; }
        public TimeSpan Duration { get; private set; }
        public string Description { get; private set; }
        public LatLon Location { get; private set; }
        public string Street { get; private set; }
        public DateTimeOffset Timestamp { get; private set; }
        public Heading Heading { get; private set; }

        public override bool Equals(object obj)
        {
            // The exact-type check means a DepartureDrivingAction never equals a plain
            // DrivingAction or an ArrivalDrivingAction with identical fields.
            if (obj == null || GetType() != obj.GetType())
                return false;
            return Equals((DrivingAction)obj);
        }

        /// <summary>
        /// Compares fields only; calling this overload directly with a subclass instance skips the
        /// type check done by Equals(object).
        /// </summary>
        public bool Equals(DrivingAction obj)
        {
            if (obj == null)
                return false;
            // Static object.Equals is used so null reference fields such as Description, Street or
            // Heading compare equal to each other instead of throwing.
            return Equals(Distance, obj.Distance) &&
                Equals(Duration, obj.Duration) &&
                Equals(Description, obj.Description) &&
                Equals(Location, obj.Location) &&
                Equals(Street, obj.Street) &&
                Equals(Timestamp, obj.Timestamp) &&
                Equals(Heading, obj.Heading);
        }

        /// <summary>
        /// Hashes the same seven fields Equals compares, so equal actions hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return HashUtils.CombineHashCodes(HashUtils.GetHashCode(Distance), new int?[] { HashUtils.GetHashCode(Duration), HashUtils.GetHashCode(Description), HashUtils.GetHashCode(Location), HashUtils.GetHashCode(Street), HashUtils.GetHashCode(Timestamp), HashUtils.GetHashCode(Heading) });
        }
    }
}
