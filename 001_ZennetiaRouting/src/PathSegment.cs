/*
 * One stretch of a path as a list of street links plus its time and distance; Points joins the
 * links' points into a single polyline. A segment built from bare points wraps them in a single
 * PointsOnlyStreetLink, so both constructors expose the same link-based view.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.Routing.Internal;

namespace Zennetia.Routing
{
    public class PathSegment
    {
        public PathSegment(IEnumerable<LatLon> points, TimeAndDistance timeAndDistance)
        {
            // Only the points constructor rejects null; the links constructor turns null into an
            // empty list.
            if (points == null)
            {
                throw new ArgumentException("Path Segment requires points to be not null.");
            }


            // The points are copied into an immutable list and paired with the segment time; the
            // distance is kept only in TimeAndDistance.
            Links = new IStreetLink[] { new PointsOnlyStreetLink(points.ToImmutableList(), timeAndDistance.Time) };

            TimeAndDistance = timeAndDistance;
        }

        public PathSegment(IEnumerable<IStreetLink> links, TimeAndDistance timeAndDistance)
        {
            Links = links ?? Enumerable.Empty<IStreetLink>();
            TimeAndDistance = timeAndDistance;
        }

        public IEnumerable<IStreetLink> Links { get; }

        public IEnumerable<LatLon> Points
        {
            get
            {
                // As with Path.Points, the first point of each later link is dropped as a repeat
                // of the prior link's last point.
                if (Links.Any())
                {
                    var firstpointlist = Links.First().Points;
                    var others = Links.Skip(1).SelectMany(s => s.Points.Skip(1));
                    return firstpointlist.Concat(others);
                }
                return Enumerable.Empty<LatLon>();
            }
        }

        public TimeAndDistance TimeAndDistance { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            return Equals((PathSegment)obj);
        }

        public bool Equals(PathSegment obj)
        {
            if (obj == null)
                return false;

            return Equals(TimeAndDistance, obj.TimeAndDistance) &&
                   Links.SequenceEqual(obj.Links);
        }

        public override int GetHashCode()
        {
            return HashUtils.CombineHashCodes(HashUtils.GetHashCode(TimeAndDistance), 
                Links.Select(p => HashUtils.GetHashCode(p)).ToArray());
        }
    }
}
