/*
 * Immutable GPS fix pairing a location and timestamp with heading and speed, with value equality
 * over all four fields and a readable ToString.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.Routing.Internal;

namespace Zennetia.Routing
{
    public class GpsPoint : IGpsPoint
    {
        public GpsPoint(LatLon location, DateTimeOffset timestamp, Heading heading, Speed speed)
        {
            Location = location;
            Timestamp = timestamp;
            Heading = heading;
            Speed = speed;
        }

        /// <summary>
        /// Leaves every property at its default, so Heading is null.
        /// </summary>
        private GpsPoint() { }

        public LatLon Location { get; private set; }
        public DateTimeOffset Timestamp { get; private set; }
        public Heading Heading { get; private set; }
        public Speed Speed { get; private set; }

        public override bool Equals(object obj)
        {
            // Exact-type check: a subclass instance never equals a GpsPoint.
            if (obj == null || GetType() != obj.GetType())
                return false;
            return Equals((GpsPoint)obj);
        }

        public bool Equals(GpsPoint obj)
        {
            if (obj == null)
                return false;
            // Heading is a class and may be null, so it goes through static Equals; Location and
            // Speed are compared by calling Equals on them directly.
            return this.Location.Equals(obj.Location) &&
                this.Timestamp.Equals(obj.Timestamp) &&
                Equals(this.Heading, obj.Heading) &&
                this.Speed.Equals(obj.Speed);
        }

        public override int GetHashCode()
        {
            // Hashes the same four fields Equals compares, keeping equal points in the same hash
            // bucket.
            return HashUtils.CombineHashCodes(Location.GetHashCode(), new int?[] {
                Timestamp.GetHashCode(),
                HashUtils.GetHashCode(Heading),
                Speed.GetHashCode() });
        }

        public override string ToString()
        {
            return string.Format("loc: {0}; time: {1}; heading: {2}; speed: {3}", Location, Timestamp, Heading, Speed);
        }
    }
}
