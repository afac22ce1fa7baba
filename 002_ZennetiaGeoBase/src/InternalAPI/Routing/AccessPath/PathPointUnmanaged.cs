/*
 * One point on an access path: its type, whether it lies on a street, its coordinates and the ids
 * of the links before and after it, kept as 64-bit values.
 */
using System;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.GeoBase.InternalAPI.Routing.AccessPath
{
    [MakeNativeStruct("routing/PathPoint.h", "PathPoint", "PathPoint")]
    struct PathPointUnmanaged
    {
        [CustomNativeType("PathPointType")]
        public PathPoint.PointType Type;
        
        [CustomNativeType("bool")]
        public bool IsOnStreet;

        [CustomNativeType("uint_point")]
        public LatLon Point;

        [CustomNativeType("uint64_t")]
        public UInt64 PrevLinkID;

        [CustomNativeType("uint64_t")]
        public UInt64 NextLinkID;
    }
}
