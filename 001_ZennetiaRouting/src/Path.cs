/*
 * Represents a route as an ordered sequence of stop-to-stop segments plus a start time. The
 * segment sequence is stored as given, the total time and distance is summed once in the
 * constructor, and Points and StopToStopTimeAndDistances are recomputed from the segments on every
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.Routing.Internal;

namespace Zennetia.Routing
{
    public class Path : IPath
    {
        public Path(IEnumerable<PathSegment> stopToStopSegments, DateTimeOffset startTimestamp)
        {
            // A null sequence becomes empty, which makes the total zero meters and zero time.
            StopToStopSegments = stopToStopSegments ?? Enumerable.Empty<PathSegment>();
            StartTimestamp = startTimestamp;
            TotalTimeAndDistance = new TimeAndDistance(StopToStopTimeAndDistances);
        }

        public IEnumerable<LatLon> Points
        {
            get
            {
                // Segments are joined end to end, dropping the first point of every later segment
                // as a repeat of the previous end; for example [A,B,C] then [C,D] gives A,B,C,D.
                if (StopToStopSegments.Any())
                {
                    var firstpointlist = StopToStopSegments.First().Points;
                    var others = StopToStopSegments.Skip(1).SelectMany(s => s.Points.Skip(1));
                    return firstpointlist.Concat(others);
                }
                return Enumerable.Empty<LatLon>();
            }
        }

        public IEnumerable<TimeAndDistance> StopToStopTimeAndDistances
        {
            get { return StopToStopSegments.Select(seg => seg.TimeAndDistance); }
        }

        public IEnumerable<PathSegment> StopToStopSegments { get; private set; }
        public TimeAndDistance TotalTimeAndDistance { get; private set; }
        public DateTimeOffset StartTimestamp { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            return Equals((Path)obj);
        }

        public bool Equals(Path obj)
        {
            if (obj == null)
                return false;
            return StopToStopSegments.SequenceEqual(obj.StopToStopSegments) &&
                Equals(TotalTimeAndDistance, obj.TotalTimeAndDistance) &&
                Equals(StartTimestamp, obj.StartTimestamp);
        }

        public override int GetHashCode()
        {
            // The two added codes guarantee a non-empty list, so First succeeds even with no
            // segments.
            var hashcodes = StopToStopSegments.Select(s => HashUtils.GetHashCode(s)).ToList();
            hashcodes.Add(HashUtils.GetHashCode(TotalTimeAndDistance));
            hashcodes.Add(HashUtils.GetHashCode(StartTimestamp));
            return HashUtils.CombineHashCodes(hashcodes.First(), hashcodes.Skip(1).ToArray());
        }
    }
}
