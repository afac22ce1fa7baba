/*
 * Holds a path fitted to a set of points as one unsplit segment, with its start time, total time
 * and distance, and off-street and on-street distance totals. The constructor snapshots the points
 * into an immutable list and, for two or more points, also exposes them through the obsolete
 * stop-to-stop views as a single PathSegment carrying the full totals. Equality and hashing use
 * the points, start time and the three totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.Routing.Internal;
using System.Collections.Immutable;

namespace Zennetia.Routing
{
    public class FittedPath : IFittedPath, IEquatable<FittedPath>
    {
        public FittedPath(IEnumerable<LatLon> points, DateTimeOffset startTimestamp, TimeAndDistance timeAndDistance, Distance offStreetDistance, Distance onStreetDistance)
        {
            Points = points.ToImmutableList();
            StartTimestamp = startTimestamp;
            TotalTimeAndDistance = timeAndDistance;

            // With fewer than two points no segment is built, so both obsolete views are empty;
            // one point, for example, gives an empty StopToStopSegments while Points still holds
            // that point.
            if (points == null || points.Count() < 2)
            {
                StopToStopSegments = Enumerable.Empty<PathSegment>();
                StopToStopTimeAndDistances = Enumerable.Empty<TimeAndDistance>();
            }
            else
            {
                // The one segment reuses the already copied Points list and the whole-path totals,
                // so its TimeAndDistance always equals TotalTimeAndDistance.
                StopToStopSegments = ImmutableList.Create(new PathSegment(Points, TotalTimeAndDistance));
                StopToStopTimeAndDistances = ImmutableList.Create(TotalTimeAndDistance);
            }

            TotalOffstreetDistance = offStreetDistance;
            TotalOnstreetDistance = onStreetDistance;
        }

        public IEnumerable<LatLon> Points { get; }
        public DateTimeOffset StartTimestamp { get; }

        [Obsolete("Redundant as the entire fitted path is treated as a single segment")]
        public IEnumerable<PathSegment> StopToStopSegments { get; }

        [Obsolete("Redundant as the entire fitted path is treated as a single segment")]
        public IEnumerable<TimeAndDistance> StopToStopTimeAndDistances { get; }
        public Distance TotalOffstreetDistance { get; }
        public Distance TotalOnstreetDistance { get; }
        public TimeAndDistance TotalTimeAndDistance { get; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            return Equals((FittedPath)obj);
        }

        public bool Equals(FittedPath obj)
        {
            if (obj == null)
                return false;

            // The obsolete segment views are left out because they are derived from Points and
            // TotalTimeAndDistance; points are compared in order.
            return Points.SequenceEqual(obj.Points) &&
                Equals(StartTimestamp, obj.StartTimestamp) &&
                Equals(TotalTimeAndDistance, obj.TotalTimeAndDistance) &&
                Equals(TotalOffstreetDistance, obj.TotalOffstreetDistance) &&
                Equals(TotalOnstreetDistance, obj.TotalOnstreetDistance);
        }

        public override int GetHashCode()
        {
            var hashcodes = new List<int?>();
            hashcodes.AddRange(Points.Select(p => HashUtils.GetHashCode(p)));
            hashcodes.Add(HashUtils.GetHashCode(StartTimestamp));
            hashcodes.Add(HashUtils.GetHashCode(TotalTimeAndDistance));
            hashcodes.Add(HashUtils.GetHashCode(TotalOffstreetDistance));
            hashcodes.Add(HashUtils.GetHashCode(TotalOnstreetDistance));

            // The list always holds at least the timestamp and three total codes, so First never
            // fails even when Points is empty.
            return HashUtils.CombineHashCodes(hashcodes.First(), hashcodes.Skip(1).ToArray());
        }
    }
}
