/*
 * Holds an immutable pair of a travel time, cut to whole seconds, and a distance, with value
 * equality that compares both parts and a hash taken from their printed form.
 */
using System;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
    /// <summary>
    /// Stores a time-distance pair.
    /// </summary>
    public struct TimeAndDistance : IEquatable<TimeAndDistance>
    {
        /// <summary>
        /// The time
        /// </summary>
        public readonly TimeSpan Time;

        /// <summary>
        /// The distance
        /// </summary>
        public readonly double Distance;

        /// <summary>
        /// Zero as a time and distance
        /// </summary>
        public static TimeAndDistance Zero
        {
            get { return new TimeAndDistance(TimeSpan.Zero, 0d); }
        }

        /// <summary>
        /// Creates a new instance of time and distance
        /// </summary>
        public TimeAndDistance(TimeSpan time, double distance)
        {
            // Rebuilding the span from its day, hour, minute and second parts drops any fraction
            // of a second, so 1.2 s and 1.9 s both store as 1 s and the two pairs compare equal.
            Time = new TimeSpan(time.Days, time.Hours, time.Minutes, time.Seconds);
            Distance = distance;
        }

        public static bool operator ==(TimeAndDistance a, TimeAndDistance b)
        {
            return a.Distance == b.Distance && a.Time == b.Time;
        }

        public static bool operator !=(TimeAndDistance a, TimeAndDistance b)
        {
            // This is the negation of the == operator: it is true when either part differs.
            return a.Distance != b.Distance || a.Time != b.Time;
        }

        public override string ToString()
        {
            return "(" + Time + ", " + Distance + ")";
        }

        public override bool Equals(object obj)
        {
            return obj is TimeAndDistance && Equals((TimeAndDistance) obj);
        }

        public override int GetHashCode()
        {
            // Builds the hash from the same two fields that equality checks, by way of their
            // printed text.
            return ToString().GetHashCode();
        }

        public bool Equals(TimeAndDistance other)
        {
            return Distance == other.Distance && Time == other.Time;
        }
    }
}
