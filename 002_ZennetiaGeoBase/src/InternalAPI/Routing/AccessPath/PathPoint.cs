namespace Zennetia.GeoBase.InternalAPI.Routing.AccessPath
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using Zennetia.GeoBase.Internal;
    using static Zennetia.GeoBase.Routing.Intersection;

    [System.Serializable]
    public struct PathPoint
    {
        /// <summary>
        /// The type of the path point.
        /// </summary>
        [Serialize]
        public PointType Type { get; private set; }

        /// <summary>
        /// The geo location of the PathPoint.
        /// </summary>
        [Serialize]
        public LatLon Point { get; private set; }

        /// <summary>
        /// Whether or not the PathPoint is on a street or an obstacle point.
        /// </summary>
        [Serialize]
        public bool IsOnStreet { get; private set; }

        /// <summary>
        /// Whether or not the point is a key point.
        /// A key point is a point at the front (prepended), or at the end (appended) of the path with
        /// a valid link ID instead of off-street link ID.
        /// For example, a key point is prepended when pathfinding from an obstacle point that is not an end of the path to a key point.
        /// </summary>
        [Serialize]
        public bool IsKeyPoint { get; internal set; }

        /// <summary>
        /// ID of the link where a key point is presented in the path. 
        /// </summary>
        [Serialize]
        public ulong PrevLinkID { get; internal set; }

        /// <summary>
        /// ID of the next link where a key point is presented in the path.
        /// </summary>
        [Serialize]
        public ulong NextLinkID { get; internal set; }

        /// <summary>
        /// Both link IDs default to Link.OffStreetLinkId.
        /// </summary>
        public PathPoint(PointType type, LatLon point, bool isOnStreet, bool isKeyPoint) :
            this(type, point, isOnStreet, isKeyPoint, Link.OffStreetLinkId, Link.OffStreetLinkId)
        {
        }

        /// <summary>
        /// The call to this() lets the auto-properties be assigned inside a struct constructor.
        /// </summary>
        public PathPoint(PointType type, LatLon point, bool isOnStreet, bool isKeyPoint, ulong prevLinkID, ulong nextLinkID) : this()
        {
            Type = type;
            Point = point;
            IsOnStreet = isOnStreet;
            IsKeyPoint = isKeyPoint;
            PrevLinkID = prevLinkID;
            NextLinkID = nextLinkID;
        }

        public override bool Equals(object other)
        {
            if (!(other is PathPoint)) { return false; }
            if (other == null) { return false; }
            var p = (PathPoint) other;
            return p.IsOnStreet == IsOnStreet &&
                   p.Point == Point &&
                   p.IsKeyPoint == IsKeyPoint &&
                   p.Type == Type &&
                   p.PrevLinkID == PrevLinkID &&
                   p.NextLinkID == NextLinkID;
        }

        public override int GetHashCode()
        {
            // Each link ID is reduced modulo 8179 and shifted into its own bit range. For example,
            // PrevLinkID 8180 gives 1 << 5 = 32. The flags set distinct bits, so points that are
            // equal under Equals always hash equally.
            return Point.GetHashCode() ^ (int) Type
                   ^ (IsOnStreet ? 2 : 4) ^ (IsKeyPoint ? 8 : 16)
                   ^ ((int) (PrevLinkID % 8179) << 5)
                   ^ ((int) (NextLinkID % 8179) << 18);
        }

        public static bool operator ==(PathPoint a, PathPoint b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(PathPoint a, PathPoint b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Copies the points into one unmanaged block of Count * SizeOf(PathPointUnmanaged) bytes
        /// and returns its start. The block is added to allocated, so the caller owns it and must
        /// free it. IsKeyPoint is not copied into the native struct.
        /// </summary>
        internal static System.IntPtr MakeUnmanaged(List<PathPoint> pathPoints, List<System.IntPtr> allocated)
        {
            var stored = System.Runtime.InteropServices.Marshal.AllocHGlobal(
                System.Runtime.InteropServices.Marshal.SizeOf(typeof(PathPointUnmanaged)) * pathPoints.Count);
            allocated.Add(stored);
            var pStored = stored;
            foreach (PathPoint p in pathPoints)
            {
                // fDeleteOld is false because the block is freshly allocated and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(new PathPointUnmanaged
                {
                    Type = p.Type,
                    IsOnStreet = p.IsOnStreet,
                    Point = p.Point,
                    PrevLinkID = p.PrevLinkID,
                    NextLinkID = p.NextLinkID
                }, pStored, false);
                // Steps by one element stride, going through Int64 so the address arithmetic does
                // not truncate on 64-bit.
                pStored = new System.IntPtr(pStored.ToInt64() + Marshal.SizeOf(typeof(PathPointUnmanaged)));
            }
            return stored;
        }

        [System.Obsolete("Use GetOnlyKeyPoints on AccessPath")]
        internal static List<PathPoint> GetOnlyKeyPoints(List<PathPoint> points)
        {
            var keyPoints = new List<PathPoint>();
            foreach (PathPoint p in points)
            {
                // Keeps key points in their original order. An empty input yields an empty list.
                if (p.IsKeyPoint) { keyPoints.Add(p); }
            }
            return keyPoints;
        }

	#pragma warning disable 1591
        [MakeNativeEnum("routing/PathPoint_PointType.h", "PathPointType", "PointType")]
        public enum PointType
        {
            /// <summary>
            /// None is 0 and the rest count up in order, so reordering members changes the Type
            /// values sent to native code.
            /// </summary>
            None = 0, Control, Direction, Implicit
        }
	#pragma warning restore 1591
    }
}
