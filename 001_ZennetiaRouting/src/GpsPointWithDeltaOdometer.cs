/*
 * Immutable GPS fix that carries location, time, heading and speed plus an extra Distance,
 * DeltaOdometer. It is a separate class, not a GpsPoint subclass, and has its own value equality
 * over all five fields.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.Routing.Internal;

namespace Zennetia.Routing
{
    public class GpsPointWithDeltaOdometer : IGpsPointWithDeltaOdometer, IEquatable<GpsPointWithDeltaOdometer>
    {
        public GpsPointWithDeltaOdometer(
            LatLon location,
            DateTimeOffset timestamp,
            Heading heading,
            Speed speed,
            Distance deltaOdometer)
        {
            Location = location;
            Timestamp = timestamp;
            Heading = heading;
            Speed = speed;
            DeltaOdometer = deltaOdometer;
        }

        public LatLon Location { get; }
        public DateTimeOffset Timestamp { get; }
        public Heading Heading { get; }
        public Speed Speed { get; }
        public Distance DeltaOdometer { get; }

        public override bool Equals(object obj)
        {
            // Exact-type check, so an instance of a subclass never equals this type even with
            // identical fields.
            if (obj == null || GetType() != obj.GetType())
                return false;
            return Equals((GpsPointWithDeltaOdometer)obj);
        }

        public bool Equals(GpsPointWithDeltaOdometer obj)
        {
            if (obj == null)
                return false;
            // Every field goes through static Equals, so a null Heading is tolerated;
            // DeltaOdometer compares by Distance's default struct equality on Meters.
            return Equals(Location, obj.Location) &&
                Equals(Timestamp, obj.Timestamp) &&
                Equals(Heading, obj.Heading) &&
                Equals(Speed, obj.Speed) &&
                Equals(DeltaOdometer, obj.DeltaOdometer);
        }

        public override int GetHashCode()
        {
            // Same five fields as Equals, in the same order.
            return HashUtils.CombineHashCodes(HashUtils.GetHashCode(Location), new int?[] { HashUtils.GetHashCode(Timestamp), HashUtils.GetHashCode(Heading), HashUtils.GetHashCode(Speed), HashUtils.GetHashCode(DeltaOdometer) });
        }

        public override string ToString()
        {
            return string.Format("loc: {0}; time: {1}; heading: {2}; speed: {3}; delta odo: {4}", Location, Timestamp, Heading, Speed, DeltaOdometer);
        }
    }
}
