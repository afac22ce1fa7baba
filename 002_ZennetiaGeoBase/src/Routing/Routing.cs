/*
 * Declares the contract for a stateful routing engine, along with the structs, enums and delegate
 * used to pass intersections and links to and from native code. The engine holds a native handle
 * in RoutingPtr and keeps the current network, stops, journal settings and progress state between
 * calls. Callers load a network, calculate routes or matrices on it, and then reset or clear it
 * before loading the next one. The interop structs follow their named native headers field by
 * field, so the managed and native layouts must change together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Traffic;
using Zennetia.GeoBase.TruckAttributes;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Calculates paths between points on the road network.
    /// </summary>
    /// <remarks>
    /// Note that an instance is not supposed to be used from multiple threads.
    /// </remarks>
    internal interface IRouting : IDisposable
    {
        /// <summary>
        /// Handle to the native routing object. As an IntPtr it is not tracked by the garbage
        /// collector, so whatever it points to is not freed by managed code on its own.
        /// </summary>
        IntPtr RoutingPtr { get; set; }

        RoutingStrategy Strategy { get; set; }

        RouteStopFull[] FullStops { get; set; }

        List<ConstraintInfo> RememberedIllegalUTurns { get; set; }

        Dictionary<IntersectionAppearance, IntersectionDescription>
            InterDescs
        { get; set; }

        LinkedList<VirtualIntersection> Virtuals { get; }

        bool GotDirections { get; set; }

        double ProgressOffset { get; set; }

        double SegmentWeight { get; set; }

        bool RecordJournal { get; set; }

        bool BeenCulled { get; set; }

        IntersectionAppearance StartAppearance { get; set; }

        VehicleSpec VehicleSpec { get; set; }

        RouteProgress RouteProgress { get; set; }

        /// <summary>
        /// CalculateRoute and BuildDirLinksFromPoints each take a Directions argument, so route
        /// results can be passed without going through this property.
        /// </summary>
        [Obsolete]Directions Directions { get; set; }

        DateTime CurrentTime { get; set; }

        Network RoutingNetwork { get; set; }

        /// <summary>
        /// Write-only: a journal path can be set through the interface but never read back.
        /// </summary>
        string JournalFile { set; }

        /// <summary>
        /// Clears the current routing network.
        /// </summary>
        /// <remarks>
        /// This function should be called every time before the new network is initialized.
        /// </remarks>
        void ClearNetwork();

        void ClearNativeNetwork();

        [Obsolete("Unused, should remove.")]
        void BuildStopNodes(RouteStopFull[] fullStops);

        IntersectionAppearance GetIntersectionAppearance(IntPtr ptr);

        /// <summary>
        /// The CancellationToken here and in the other long-running methods is the library's own
        /// Concurrency type, not System.Threading.CancellationToken.
        /// </summary>
        void CullRoute(IntersectionAppearance startIntersectionAppearance, IntersectionAppearance finalIntersectionAppearance, CancellationToken cancelled);

        /// <summary>
        /// RouteResetType chooses between a Quick reset and a Full reset; see that enum for what
        /// each one removes.
        /// </summary>
        void ResetNetwork(RouteResetType routeResetType);

        Intersection QueryIntersection(LatLon latLon);

        bool RememberIllegalUturn(ConstraintInfo constraintInfo, ConstraintLinks[] prevViolations);

        Intersection GetIntersection(IntPtr intPtr);

        Intersection GetIntersection(LatLon latLon);

        IntPtr GetIntersectionLinks(IntPtr ptr);

        ulong GetMemoryUsage();

        // Calculates matrix for RouteStops starting at startRowIndex, totaling rowCount rows.
        void CalculateFullMatrixCosts(RouteStopFull[] fullStops, RoutingStrategy strategy, bool obeyConstraints, int startRowIndex, int rowCount, CancellationToken cancelToken);

        /// <summary>
        /// obeyConstraints appears twice, as the fifth and eighth arguments, so callers must keep
        /// the two positions apart when passing literals.
        /// </summary>
        void CalculateMatrix(RouteStopFull[] fullStops, RouteStopFull stop, int stopNum, RoutingStrategy strategy, bool obeyConstraints, int maxStops, LinkCost maxCost, bool obeyConstraints2, LatLon[] locationsToCalculate, CancellationToken cancelToken);

        void ResumeJournal();

        void AddStopNode(RouteStop stop, CancellationToken cancellationToken);

        void AddStreetLinksAroundLocations(RouteTypes routeType, RouteStopFull[] routeStopFull, bool obeyConstraints, CancellationToken cancellationToken);

        void EndJournal();

        void EnsureIntersectionExists(LatLon latLon);

        void InitNetwork(RouteStopFull[] fullStops, bool quick, RouteTypes routeType, CancellationToken cancelToken);

        void ReplayJournal(CancellationToken cancelToken);

        void DumpNetwork(string p, bool p_2);

        /// <summary>
        /// Same as the overload on the GetConstraints line further down, plus a validOnly flag.
        /// </summary>
        List<ConstraintLinks> GetConstraints(LatLon latLon, uint p, Zennetia.GeoBase.TimeZone tz, bool validOnly);

        /// <summary>
        /// Returns a double and also reports a travel time and the start and end appearances
        /// through out parameters.
        /// </summary>
        double CalculateRoute(Directions directions, RoutingStrategy strategy, int startLegIndex, int numberOfLegs, TimeSpan startTimeOffset, RouteTypes routeType, LinkCost maxCost, out TimeSpan time, out IntersectionAppearance startApp, out IntersectionAppearance endApp, bool illegal_retry, CancellationToken cancelToken);

        /// <summary>
        /// Internal.Routing is resolved relative to the enclosing Zennetia.GeoBase namespace, so it
        /// names Zennetia.GeoBase.Internal.Routing.
        /// </summary>
        Internal.Routing.RouteCalcInfo GetCalcInfo();

        List<ConstraintLinks> GetConstraints(LatLon latLon, uint p, Zennetia.GeoBase.TimeZone tz);

        /// <summary>
        /// Both structs are passed by ref, so the results are written into the caller's own
        /// variables.
        /// </summary>
        void RoutingGetIntersectionInfo(LatLon latLon, ref GBMarshalHelper.gb_address gba, ref GBMarshalHelper.geocode_extra_info gei);

        void StitchMultiCountrySuperlinksTogether();

        void BuildDirLinksFromPoints(Directions directions, bool lookupViolations, RouteStopFull[] stops, CancellationToken cancelToken);

        void InitNetworkForDirections(RouteStopFull[] fullStops, LatLon[] points, CancellationToken cancelToken);
    }

    #region Declarations

    /// <summary>
    /// Uses the Cdecl calling convention to match the native caller. The delegate instance passed
    /// to native code must stay referenced for as long as native code may call it, because the
    /// function pointer alone does not keep it alive. userObj carries the caller's context back
    /// into the callback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [DeclareNativeType("routeLinkResult")]
    internal delegate void InteropAddLink(IntPtr userObj,
        Rectangle points,
        ushort distance,
        ushort flags,
        FeatureInfo street,
        byte linkNum,
        UInt64 link_id);

    /// <summary>
    /// Structs use sequential layout by default, so field order and types here must match the named
    /// native struct exactly. The struct is unsafe because links is a raw pointer.
    /// </summary>
    [Unobfuscated]
    [MakeNativeStruct("intersectionunmanaged.h", "MarshalIntersection", "MarshalIntersection")]
    internal unsafe struct IntersectionUnmanaged
    {
        public int isWaypoint;
        public int isEndPoint;
        public int isRealIntersection;
        public LatLon location;
        /// <summary>
        /// IntersectionClass is stored in this field, so the numeric values of that enum are part
        /// of the layout shared with native code.
        /// </summary>
        public IntersectionClass type;
        [CustomNativeType("Link*")]
        public LinkUnmanaged* links;
        [CustomNativeType("Intersection*")]
        public IntPtr native;
    }

    /// <summary>
    /// Mirrors the generated native appearance struct; route and ptr both hold
    /// IntersectionAppearance pointers, and inter holds an Intersection pointer.
    /// </summary>
    [MakeNativeStruct("intersectionappearanceunmanaged_gen.h",
                      "MarshalIntersectionAppearance",
                      "MarshalIntersectionAppearance")]
    internal struct IntersectionAppearanceUnmanaged
    {
        [CustomNativeType("GeoBase::Routing::LinkCost")]
        public LinkCost cost;
        [CustomNativeType("IntersectionAppearance*")]
        public IntPtr route;
        [CustomNativeType("Intersection*")]
        public IntPtr inter;
        [CustomNativeType("IntersectionAppearance*")]
        public IntPtr ptr;
    }

    /// <summary>
    /// The values are implicit, from 0 for Intersection through 3 for OverlayIntersection, so
    /// reordering the members changes what native code reads in IntersectionUnmanaged.type.
    /// </summary>
    [Unobfuscated]
    internal enum IntersectionClass
    {
        Intersection,
        VirtualIntersection,
        StopIntersection,
        OverlayIntersection
    }

    /// <summary>
    /// None is 0, which makes it the default value of an unset JournalMode.
    /// </summary>
    internal enum JournalMode
    {
        None,
        Load,
        Save
    }

    #endregion
}
