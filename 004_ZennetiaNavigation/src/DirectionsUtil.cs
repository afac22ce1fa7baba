using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation
{
    /// <summary>
    /// Turns read off the route's geometry: where the route bends between two directions, which
    /// way and how sharply, as the turn icon names the movement categorizer gives.
    /// </summary>
    public static class DirectionsUtil
    {
        /// <summary>A heading change from this many degrees on is a turn.</summary>
        const double TurnDegrees = 30;

        const double BearDegrees = 45;

        const double SharpDegrees = 135;

        /// <summary>The change of heading at the point, -180..180 (positive: to the right).</summary>
        static double HeadingChangeAt(LatLon[] points, int index)
        {
            if (index <= 0 || index >= points.Length - 1) return 0;
            var before = MathUtil.GetHeading(points[index - 1], points[index]);
            var after = MathUtil.GetHeading(points[index], points[index + 1]);
            var change = after - before;
            while (change > 180) change -= 360;
            while (change < -180) change += 360;
            return change;
        }

        /// <summary>
        /// The point strictly between two direction points where the route turns most, when it
        /// turns there by at least the turn angle.
        /// </summary>
        public static bool FindMissingTurnPoint(LatLon[] points, int fromIndex, int toIndex, out int turnPointIndex)
        {
            turnPointIndex = -1;
            double sharpest = TurnDegrees;
            for (var i = Math.Max(1, fromIndex + 1); i < Math.Min(toIndex, points.Length - 1); i++)
            {
                var change = Math.Abs(HeadingChangeAt(points, i));
                if (change >= sharpest)
                {
                    sharpest = change;
                    turnPointIndex = i;
                }
            }
            return turnPointIndex >= 0;
        }

        /// <summary>The side and kind of the turn at the point (None when the route goes straight on).</summary>
        public static (TurnDirection, DirectionType) GetTurnTypeAtPoint(LatLon[] points, int index)
        {
            var change = HeadingChangeAt(points, index);
            var magnitude = Math.Abs(change);
            if (magnitude < TurnDegrees) return (TurnDirection.None, DirectionType.None);
            var side = change < 0 ? TurnDirection.Left : TurnDirection.Right;
            var kind = magnitude < BearDegrees ? DirectionType.Bear : magnitude >= SharpDegrees ? DirectionType.Sharp : DirectionType.Turn;
            return (side, kind);
        }

        /// <summary>The turn icon name of the turn at the point.</summary>
        public static string GetTurnTypeStingAtPoint(LatLon[] points, int index)
        {
            var (side, kind) = GetTurnTypeAtPoint(points, index);
            if (side == TurnDirection.None) return "straight";
            var name = side == TurnDirection.Left ? "left" : "right";
            return kind == DirectionType.Bear ? name + "_bear" : kind == DirectionType.Sharp ? name + "_sharp" : name;
        }

        /// <summary>
        /// The icon of a name change: the bend of the route at its point, measured from the heading
        /// the vehicle comes in with.
        /// </summary>
        public static string GetTurnTypeAtNameChangePoint(LatLon[] points, int index, double heading)
        {
            if (index < 0 || index >= points.Length - 1) return "straight";
            var change = MathUtil.HeadingDiff(heading, MathUtil.GetHeading(points[index], points[index + 1]));
            if (Math.Abs(change) < BearDegrees) return "straight";
            return change < 0 ? "left_bear" : "right_bear";
        }

        /// <summary>The highway a direction leads onto (its first highway name), or null.</summary>
        public static HighwayInfo GetHighwayInfoFromDirection(Direction direction)
        {
            var names = direction?.Dir?.LastLinkStreetNameDetails?.HighwayNames;
            return names != null && names.Length > 0 && !string.IsNullOrEmpty(names[0]) ? new HighwayInfo(names[0]) : null;
        }

        public class HighwayInfo
        {
            public HighwayInfo(string highwayNumber)
            {
                HighwayNumber = highwayNumber;
            }

            public string HighwayNumber { get; }
        }
    }
}
