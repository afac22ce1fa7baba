using System;
using System.Security;
using Zennetia.GeoBase.Internal;
//using Zennetia.GeoBase.Transactional;
using Zennetia.GeoBase.TruckAttributes;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// the different types of route preferences
    /// </summary>
    public enum RouteIndex
    {
        /// <summary>
        /// represents the "Surface" route preference
        /// </summary>
        Surface = 0,

        /// <summary>
        /// represents the "Arterial" route preference
        /// </summary>
        Arterial = 1,

        /// <summary>
        /// represents the "Secondaries" route preference
        /// </summary>
        Secondaries = 2,

        /// <summary>
        /// represents the "Highways" route preference
        /// </summary>
        Highways = 3,

        /// <summary>
        /// represents the "Fastest" route preference
        /// </summary>
        All = 4
    }

    /// <summary>
    /// Suitable driving behaviour when the route passes a road crossing
    /// </summary>
    public enum RoadCrossingBehavior
    {
        /// <summary>
        /// driving though a road crossing is allowed
        /// </summary>
        Allowed = 0,
        /// <summary>
        /// driving though a road crossing is discouraged
        /// </summary>
        Discouraged = 1,
        /// <summary>
        /// driving though a road crossing is forbidden
        /// </summary>
        Forbidden = 2
    }

    /// <summary>
    /// Intersection type
    /// </summary>
    [Unobfuscated]
    public enum IntersectionType
    {
        /// <summary>
        /// No type
        /// </summary>
        int_None,
        /// <summary>
        /// T intersection (not in freeway or ramp)
        /// </summary>
        int_T,
        /// <summary>
        /// YSPLIT intersection (not in freeway or ramp)
        /// </summary>
        int_YSplit,
        /// <summary>
        /// YJOIN intersection (not in freeway or ramp)
        /// </summary>
        int_YJoin,
        /// <summary>
        /// 4WAY intersection (not in freeway or ramp)
        /// </summary>
        int_4Way,
        /// <summary>
        /// COMPLEX intersection (not in freeway or ramp)
        /// </summary>
        int_Complex,
        /// <summary>
        /// SKIP_BYPASS intersection (not in freeway or ramp)
        /// </summary>
        int_SkipBypass,
        /// <summary>
        /// RNDABTE intersection
        /// </summary>
        int_RoundAboutEntry,
        /// <summary>
        /// RNDABTI intersection
        /// </summary>
        int_RoundAboutInside,
        /// <summary>
        /// RNDABTX intersection
        /// </summary>
        int_RoundAboutExit,
        /// <summary>
        /// RAMPX intersection
        /// </summary>
        int_RampExit,
        /// <summary>
        /// RAMPE intersection
        /// </summary>
        int_RampEntry,
        /// <summary>
        /// in freeway
        /// </summary>
        int_IntersectionEntry,
        /// <summary>
        /// out freeway
        /// </summary>
        int_IntersectionExit,
        /// <summary>
        /// FERRYC intersection
        /// </summary>
        int_ChangeFerry,
        /// <summary>
        /// UTURN intersection
        /// </summary>
        int_UTurn,
        /// <summary>
        /// INSIDE intersection (a point inside freeway intersectbetween one intersection)
        /// </summary>
        int_InsideIntersection,
        /// <summary>
        /// Split intersection (an intersection which inbetw and outbetw may have more thaepts an intersection which inbetw and outbetw may have more thaan one link, ex: in or out freeway between two calculation links)
        /// </summary>
        int_Split,
        /// <summary>
        /// Driving is forced to continue on the same street, although the street may change (only occurs at end of ferry crossings)
        /// </summary>
        int_Continue,
        /// <summary>
        /// an intersection on a ferry, loads the boat.
        /// </summary>
        int_EmbarkFerry,
        /// <summary>
        /// an intersection where a ferry returns you to the mainland.
        /// </summary>
        int_DisembarkFerry,
        /// <summary>
        /// special type for use by StopIntersection's,
        /// </summary>
        int_Departure,
        /// <summary>
        /// special type for use by StopIntersection's,
        /// </summary>
        int_EndPoint
    }

    /// <summary>
    /// Layout must match the native RouteStopFull header; Costs, Distances and Times point to
    /// arrays of NumCosts doubles.
    /// </summary>
    [MakeNativeStruct("routing/RouteStopFull.h", "RouteStopFull", "RouteStopFull")]
    internal unsafe struct RouteStopFullUnmanaged
    {
        public LatLon Location;
        [CustomNativeType("double*")]
        public IntPtr Costs;
        [CustomNativeType("double*")]
        public IntPtr Distances;
        [CustomNativeType("double*")]
        public IntPtr Times;
        public int NumCosts;
        /// <summary>
        /// 1001 is outside any compass range and serves as the default, meaning no heading was
        /// given.
        /// </summary>
        [DeclareDefaultLiteralValue("1001.0f")]
        public float Heading;
        public int IsWaypoint;
        public int TimeSincePreviousStop;
        public float Speed;
        public int DirectToNext;
        /// <summary>
        /// The Num fields and their arrays go together: a count of zero goes with a NULL pointer.
        /// </summary>
        [DeclareDefaultLiteralValue("0")]
        public UInt32 NumApproaches;
        [CustomNativeType("AccessPath**")]
        [DeclareDefaultLiteralValue("NULL")]
        public IntPtr Approaches;
        [DeclareDefaultLiteralValue("0")]
        public UInt32 NumDepartures;
        [CustomNativeType("AccessPath**")]
        [DeclareDefaultLiteralValue("NULL")]
        public IntPtr Departures;
    }


    /// <summary>
    /// Represents whether a given stop was violated
    /// </summary>
    public enum RouteStopWindowViolation
    {
        /// <summary>
        /// The stop met the timed window
        /// </summary>
        None = 0,

        /// <summary>
        /// The stop arrived too late
        /// </summary>
        TooLate = 1,

        /// <summary>
        /// The stop arrived too early
        /// </summary>
        TooEarly = 2
    }


    /// <summary>
    /// Vehicle types that effect routing.
    /// </summary>
    /// <remarks>
    /// Not all can be used for routing by themselves.
    /// </remarks>
    [Flags]
    public enum VehicleType
    {
        /// <summary>
        /// Zero, so it combines with no flag; test for it with equality, not HasFlag.
        /// </summary>
        Default = 0,
        Auto = 1 << 0,
        Bus = 1 << 1,
        Taxi = 1 << 2,
        CarPool = 1 << 3,
        Pedestrian = 1 << 4,


        Emergency = 1 << 8,

        #region Truck Types

        StraightTruck = 1 << 9,
        TractorSemiTrailer = 1 << 10,

        // Double trailer
        StandardDouble = 1 << 11,
        IntermediateDouble = 1 << 12,
        LongDouble = 1 << 13,
        Triple = 1 << 14,

        OtherLCV = 1 << 15, // Longer Combination Vehicle

        #endregion Truck Types

        Unknown = 1 << 16,

        /// <summary>
        /// Union of every truck bit from StraightTruck through OtherLCV; add any new truck type
        /// here as well.
        /// </summary>
        Truck = StraightTruck | TractorSemiTrailer | StandardDouble | IntermediateDouble | LongDouble | Triple | OtherLCV,
        /// <summary>
        /// Pedestrian and Unknown are left out of All, and AllButEmergency removes only the
        /// Emergency bit.
        /// </summary>
        All = Auto | Bus | Taxi | CarPool | Emergency | Truck,
        AllButEmergency = All & ~Emergency
    }

    /// <summary>
    /// Kinds of load carried by a vehicle.
    /// </summary>
    [Flags]
    public enum LoadType
    {
        /// <summary>
        /// The category values are multiples of 256, and each specific kind adds a small number to
        /// its category, so Hazmat_3 = 256 + 3 = 259.
        /// </summary>
        None = 0,
        /// <summary>
        /// These values share bits, so a bitwise test can match the wrong kind: BuildingMaterials
        /// (768) contains Hazardous (256), and Coal (1025) contains Hazmat_1's low bit.
        /// </summary>
        Hazardous = 256,
        Agricultural = 512,
        BuildingMaterials = 768,
        NaturalResource = 1024,
        /// <summary>
        /// Same value as Hazardous; the two names cannot be told apart at runtime.
        /// </summary>
        AllHazmat = 256,
        Hazmat_1 = 257,
        Hazmat_2 = 258,
        Hazmat_3 = 259,
        Hazmat_4 = 260,
        Hazmat_5 = 261,
        Hazmat_6 = 262,
        Hazmat_7 = 263,
        Hazmat_8 = 264,
        Hazmat_9 = 265,
        Hazmat_I = 266,
        SanitaryWaste = 267,
        GoodsHarmfulToWater = 268,
        Coal = 1025,
        Forestry = 1026,
        Sand = 1027,
        Gravel = 1028
    }

    /// <summary>
    /// Describes a movement made along a route.
    /// </summary>
    [Flags]
    public enum MovementType
    {
        /// <summary>
        /// The low bits 1 to 6 hold a count such as a roundabout exit number, not separate flags;
        /// the real flags start at 1 &lt;&lt; 5.
        /// </summary>
        None = 0,
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Fifth = 5,
        Sixth = 6,
        /// <summary>
        /// Counts above 31 would run into Left, which is 1 &lt;&lt; 5 = 32.
        /// </summary>
        Left = 1 << 5,
        Right = 1 << 6,
        Merge = 1 << 7,
        DrivingSide = 1 << 8,
        /// <summary>A straight movement that bends slightly clockwise or anticlockwise.</summary>
        StraightClockwise = 1 << 9,
        StraightAntiClockwise = 1 << 10,
        Turn = 1 << 11,
        UTurn = 1 << 12,
        Roundabout = 1 << 13,
        EmbarkFerry = 1 << 14,
        DisembarkFerry = 1 << 15,
        ChangeFerry = 1 << 16,
        LeaveFreeway = 1 << 17,
        JoinFreeway = 1 << 18,
        ChangeFreeways = 1 << 19,
        Depart = 1 << 20,
        Arrive = 1 << 21,
        Split = 1 << 22,
        SkipBypass = 1 << 23
    }

    /// <summary>
    /// Types of notes attached to directions.
    /// </summary>
    public enum NoteType
    {
        StateChange = 0,
        TollwayBegins = 1,
        TollwayEnds = 2,
        NameChange = 3,
        FreewayEnds = 4,
        WayPointApproaching = 5,
        WayPointPassed = 6,
        DrivingBreak = 7
    }

    /// <summary>
    /// Direction of a turn at a roundabout.
    /// </summary>
    public enum RoundAboutTurnDirection
    {
        /// <summary>
        /// Powers of two, so unlike the other numbered enums here these values can be combined as
        /// bits.
        /// </summary>
        Left = 1,
        Right = 2,
        None = 4,
        UTurn = 8,
        /// <summary>
        /// Angle classes between the plain directions share the bits of the directions they lie
        /// between, so an exit count can settle them.
        /// </summary>
        MildLeft = Left | None,
        MildRight = Right | None,
        SharpLeft = Left | UTurn,
        SharpRight = Right | UTurn,
        SharpLeftUTurn = Left | Right | UTurn
    }

    /// <summary>
    /// Units in which route costs are expressed.
    /// </summary>
    public enum RouteCostUnits
    {
        Seconds = 0,
        Meters = 1,
        Kilometers = 2,
        Yards = 3,
        Miles = 4,
        Currency = 5,
        Custom = 6
    }

    /// <summary>
    /// Possible states of route optimization.
    /// </summary>
    [Unobfuscated]
    internal enum OptimizeStopOptions
    {
        /// <summary>
        /// Task is just done the normal way
        /// </summary>
        None,
        /// <summary>
        /// Arrival times from the previous optimization should be used as a constraint.
        /// </summary>
        UseWindows,
        /// <summary>
        /// Arrival traffic times are marked as time dependant, and will be recalculated.
        /// </summary>
        UseTimedTraffic
    }

    /// <summary>
    /// Speed limit source.
    /// </summary>
    [MakeNativeEnum("speed_limit_source.h", "SpeedLimitSource")]
    public enum SpeedLimitSource
    {
        /// <summary>
        /// Each value is the character code of a letter, so it matches a single-letter code on the
        /// native side; 'E' is 69.
        /// </summary>
        Invalid     = 0,
        Estimated   = 'E', // = 69
        None        = 'N', // = 78
        Posted      = 'Y', // = 89
        VehicleConstraint        = 'V', // = 86
        TimeDependentConstraint  = 'T', // = 84
        RegionalPolicy           = 'R', // = 82
        TimeDependentRegionalPolicy = 'X', // = 88
        RoadEdit    = 'D', // = 68
    }

    /// <summary>
    /// Possible values for departure and arrival time that indicate routing should assume no traffic.
    /// </summary>
    internal enum TrafficMode
    {
        /// <summary>
        /// Indicates traffic should be taken into account
        /// </summary>
        WithTraffic = 0,

        /// <summary>
        /// Indicates traffic should not be taken into account.
        /// </summary>
        WithoutTraffic
    }

    /// <summary>
    /// Types of routing network
    /// </summary>
    [Unobfuscated]
    [MakeNativeEnum("routetypes.h")]
    internal enum RouteTypes
    {
        /// <summary>
        /// Order gives the values the generated routetypes.h expects, so members must not be
        /// reordered.
        /// </summary>
        PointToPoint,
        Matrix,
        Highlight,
        ReachableArea,
        PointToPointNoNetwork
    }

    /// <summary>
    /// how to handle route recalculation.
    /// </summary>
    [Unobfuscated]
    [MakeNativeEnum("reset_type.h", "RouteResetType", "RouteResetType")]
    internal enum RouteResetType
    {
        /// <summary>
        /// Only removes per computation links
        /// </summary>
        Quick = 0,
        /// <summary>
        /// Removes all links and streets from graph, only mesh and bounds remain
        /// </summary>
        Full,
        /// <summary>
        /// Counts the reset types rather than naming one; do not pass it as a reset mode.
        /// </summary>
        NumResetTypes
    }

    [Unobfuscated]
    [MakeNativeEnum("runresult.h")]
    internal enum RunResult
    {
        /// <summary>
        /// Member order has to stay in step with the generated runresult.h.
        /// </summary>
        NoRoutesFound,
        FoundRoute,
        ReachedMaxCost,
        RunAborted,
        NoRoutesPossible,
        EarlyReturnRequested,
    }
}
