/*
 * A count plus a pointer to that many native PathPoint records, defaulting to 0 and NULL.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.InternalAPI.Routing.AccessPath
{
    [MakeNativeStruct("routing/AccessPath.h", "AccessPath", "AccessPath")]
    struct AccessPathUnmanaged
    {
        [DeclareDefaultLiteralValue("0")]
        public uint NumIntersectionPoints;

        [CustomNativeType("PathPoint*")]
        [DeclareDefaultLiteralValue("NULL")]
        public IntPtr IntersectionPoints;
    }
}
