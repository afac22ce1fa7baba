using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Serialization;
using Zennetia.GeoBase.TruckAttributes;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Routing
{
    #region Delegates

    /// <summary>
    /// A delegate function to check if a key can be used
    /// </summary>
    /// <param name="constraintStart">The start of the constraint.</param>
    /// <param name="constraintEnd">The end of the constraint</param>
    /// <param name="linkId">This identifies the unique geolink this constraint belongs to.</param>
    /// <param name="time">The time of day.</param>
    /// <param name="timezone">The timezone of ConstraintPoint</param>
    /// <returns>A bool which is true if the key can access the constraint.</returns>
    public delegate bool KeyAccessPredicate(LatLon constraintStart, LatLon constraintEnd, ulong linkId, DateTime time, Zennetia.GeoBase.TimeZone timezone);
    /// <summary>
    /// Native-facing form of KeyAccessPredicate: the time is a raw ulong and the result an int,
    /// where non-zero grants access.
    /// </summary>
    internal delegate int KeyAccessPredicateInt(LatLon constraintStart, LatLon constraintEnd, ulong linkId, ulong time, Zennetia.GeoBase.TimeZone timezone);

    /// <summary>
    /// A delegate function to adjust the cost of a link while routing.
    /// </summary>
    public delegate void RouteCustomCostFunc(CustomRoutingInfo linkInfo, ref LinkCost linkCost);

    [DeclareNativeType("RouteCustomEval")]
    internal delegate void RouteCustomEvalInt(LatLon LinkStart, LatLon LinkEnd, float length, IntPtr flags, IntPtr lastFlags, ulong link_id, LinkCost cumulativeCost, ref LinkCost linkCost, FeatureInfo streetOffset, uint linkNo, long ctime, int timezone, IntPtr userObj);

    /// <summary>
    /// A delegate function to report routing progress.
    /// </summary>
    public delegate void RouteProgress(double complete, string doing);

    /// <summary>
    /// Read through pointers from native memory, so layout must match the native Link; prev chains
    /// links back along a path.
    /// </summary>
    internal struct LinkUnmanaged
    {
        public IntPtr other;
        public FeatureInfo Street;
        public ushort LinkNo;
        public ushort distance;
        public unsafe LinkUnmanaged* prev;
        public IntPtr flags;
        public uint LinkId;
        public uint isMask;
    }

    /// <summary>
    /// The I1 marshalling makes each bool one byte, matching a C++ bool.
    /// </summary>
    [MakeNativeStruct("routing/strategy/strategy_gen.h", "NetworkLoadingParamsData")]
    internal struct NetworkLoadingParamsData
    {
        public EllipseNetworkParamsData EllipseParams;

        [MarshalAs(UnmanagedType.I1)]
        public bool EnableSausage;
    }

    [MakeNativeStruct("routing/strategy/strategy_gen.h", "LazyNetworkLoadingParamsDataGen")]
    internal struct LazyNetworkLoadingParamsData
    {
        [MarshalAs(UnmanagedType.I1)]
        public bool EnableLazyNetworkLoading;
        [MarshalAs(UnmanagedType.I1)]
        public bool UseLazyNetworkLoadingBeforeFirstGrowth;
        [MarshalAs(UnmanagedType.I1)]
        public bool EnableBidirectionalSearch;
        [MarshalAs(UnmanagedType.I1)]
        public bool PerformFullSearch;
        [MarshalAs(UnmanagedType.I1)]
        public bool UseNlcLinks;
        [MarshalAs(UnmanagedType.I1)]
        public bool UseFcLinks;
        [MarshalAs(UnmanagedType.I1)]
        public bool HighNlcClassOnly;
        [MarshalAs(UnmanagedType.I1)]
        public bool HighFcClassOnly;

        /// <summary>
        /// Each of these arrays must hold exactly FcCount or NlcCount elements (5) when marshalled,
        /// one per road class.
        /// </summary>
        public const int FcCount = 5;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = FcCount)]
        public double[] FcTileRangeKm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = FcCount)]
        public double[] FcTileSizeDeg;

        public const int NlcCount = 5;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NlcCount)]
        public double[] NlcTileRangeKm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NlcCount)]
        public double[] NlcTileSizeDeg;

        /// <summary>
        /// Scales the tile range for low road classes; 1.0 leaves the range as it is.
        /// </summary>
        public double LowClassExtendedRangeMultiplier;

        [MarshalAs(UnmanagedType.I1)]
        public bool EnableLazyNetworkForSuperlinks;
        public double SuperlinksTileRangeKm;
        public double SuperlinksTileSizeDeg;
    }

    #endregion
}
