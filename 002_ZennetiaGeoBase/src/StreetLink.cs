using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Zennetia.GeoBase.GeoFence;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// A segment of a street.
    /// </summary>
    public abstract class StreetLink : ISerializable
    {
        /// <summary>
        /// Gets the RouteFlag for this arc.
        /// </summary>
        public abstract RouteFlag Flags { get; }
        /// <summary>
        /// The lADDRNREF.
        /// </summary>
        public abstract int LAddrNRef { get; }
        /// <summary>
        /// The lADDRREF.
        /// </summary>
        public abstract int LAddrRef { get; }

        /// <summary>
        /// Gets the names
        /// </summary>
        public abstract string[] Names { get; }

        /// <summary>
        /// Gets the points
        /// </summary>
        public abstract LatLon[] Points { get; }

        /// <summary>
        /// Gets the Vendor
        /// </summary>
        public abstract string Vendor { get; }

        /// <summary>
        /// Gets the R /ADDR NREF.
        /// </summary>
        public abstract int RAddrNRef { get; }
        /// <summary>
        /// The lpostcode for the left of the street.
        /// </summary>
        public abstract string LPostcode { get; }
        /// <summary>
        /// The rpostcode for the right of the street.
        /// </summary>
        public abstract string RPostcode { get; }
        /// <summary>
        /// Gets the R /ADDR REF.
        /// </summary>
        public abstract int RAddrRef { get; }

        /// <summary>
        /// Gets the parameter street
        /// </summary>
        public abstract Street Street { get; }
        /// <summary>
        /// Gets the Z value at the end of the link.
        /// </summary>
        public abstract int Z_End { get; }
        /// <summary>
        /// Gets the Z value at the start of the link.
        /// </summary>
        public abstract int Z_Start { get; }

        /// <summary>
        /// The first point in the Points array.
        /// </summary>
        public LatLon FirstPoint { get { return Points[0]; } }

        /// <summary>
        /// The last point in the Points array.
        /// </summary>
        public LatLon LastPoint { get { return Points[Points.Length - 1]; } }

        /// <summary>
        /// Gets the Link ID.
        /// </summary>
        public abstract ulong LinkId { get; }

        /// <summary>
        /// Gets the TimeZone value.
        /// </summary>
        [Unobfuscated]
        public abstract int TimeZoneNum { get; }

        /// <summary>
        /// Gets the time zone of the link.
        /// </summary>
        public abstract TimeZone TimeZone { get; }

        /// <summary>
        /// Finds all links that are joined to this link by a turn, including their expanded street names.
        /// </summary>
        /// <param name="flags">The flags for the expansion.</param>
        /// <returns>An array of the <see cref="LogicalStreetLink"/>s joined with this link.</returns>
        public LogicalStreetLink[] GetExpandedStreet(ExpansionFlags flags)
        {
            // A GeoStreamRepository on this thread means the data lives on a server, so the
            // expansion runs remotely rather than through a local StreetExpander.
            var repo = Repository.CurrentThreadRepository as GeoStreamRepository;

            if (repo != null)
            {
                // The first point, link ID and vendor are sent so the server can find this link;
                // Points must hold at least one point or this throws.
                var result = repo.Invoke("DataQuery.ashx", "GetExpandedStreet", new object[] { this.Points[0], this.LinkId, this.Vendor, flags });
                // The remote call returns an untyped object array, and each element is cast; an
                // element of any other type throws InvalidCastException.
                return ArrayUtils.ConvertAll(
                    (object[])result,
                    o => (LogicalStreetLink) o);
            }

            // Local path, taken when there is no current repository or it is not a
            // GeoStreamRepository.
            var streetExpander = new StreetExpander(this, flags);
            return streetExpander.GetExpandedStreet();
        }

        /// <summary>
        /// Gets whether this link is 'just a footpath'.
        /// </summary>
        internal bool IsFootpath
        {
            get
            {
                // A footpath allows pedestrians and no vehicle class at all; a link that also
                // allows, say, only taxis does not count.
                return Flags.AR_PEDEST && !( Flags.AR_AUTO|| Flags.AR_BUS || Flags.AR_CARPOOL || Flags.AR_DELIV || Flags.AR_EMERVEH || Flags.AR_TAXIS || Flags.AR_TRAFF || Flags.AR_TRUCK);
            }
        }

        /// <summary>
        /// Hashes only linkid and linkno, the same pair LocalStreetLink.Equals compares, with 17
        /// and 31 as seed and multiplier; unchecked lets the arithmetic wrap.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + linkid.GetHashCode();
                hash = hash * 31 + linkno.GetHashCode();
                return hash;
            }
        }

        [Unobfuscated]
        internal FeatureInfo linkid;

        [Unobfuscated]
        internal uint linkno;

        /// <summary>
        /// Queries the 'classification data' for this link.
        /// </summary>
        /// <returns>The new classification data for the link, or null if it is not available.</returns>
        internal virtual NewClassificationData? QueryRouteClass()
        {
            // The base returns null, meaning no classification data; subclasses may override.
            return null;
        }

        internal virtual double GetLength(DistanceUnit units)
        {
            // Sums the distance along every point of the polyline, not the straight line between
            // the ends.
            var dist = new DistanceMeter();
            dist.AddPoints(Points);
            return dist.Distance(units);
        }

        /// <summary>
        /// Gets the lat lon that is the end of the street that is not
        /// <paramref name="from"/>.
        /// </summary>
        /// <param name="from">Either an endpoint of the <see cref="StreetLink"/>.</param>
        /// <returns>The other point.</returns>
        /// <exception cref="ArgumentException"> Thrown when the argument-supplied point
        /// is not an endpoint of the <see cref="StreetLink"/>.</exception>
        public LatLon GetOtherEnd(LatLon from)
        {
            // Equality here includes Z, unlike the EqualsNoZ checks elsewhere, so an endpoint with
            // a different Z is rejected.
            if (from != FirstPoint && from != LastPoint)
            {
                throw new ArgumentException("LatLon must match either the start or the end.");
            }
            // On a closed loop whose first and last points match, this returns FirstPoint
            // whichever end was given.
            return from == FirstPoint ? LastPoint : FirstPoint;
        }

        /// <summary>
        /// The stream always names RemoteStreetLink as the type, so the receiving side builds a
        /// RemoteStreetLink whatever the concrete class.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.SetType(typeof(RemoteStreetLink));

            info.AddValue("Flags",   Flags);
            info.AddValue("LAddrNRef", LAddrNRef);
            info.AddValue("LAddrRef", LAddrRef);
            info.AddValue("Names", Names);
            info.AddValue("Points", Points);
            info.AddValue("RAddrNRef", RAddrNRef);
            info.AddValue("RAddrRef", RAddrRef);
            info.AddValue("Street", Street);
            info.AddValue("Z_End", Z_End);
            info.AddValue("Z_Start", Z_Start);
            info.AddValue("linkid", linkid);
            info.AddValue("linkno", linkno);
            info.AddValue("LinkId", LinkId);
            info.AddValue("LPostcode" ,LPostcode);
            info.AddValue("RPostcode" ,RPostcode);
            // A System.Version in the streaming context names the reader's version; without one,
            // every field is written.
            Version v = null;
            v = context.Context as System.Version;

            if (v == null || v >= new Version(3, 6, 3, 0))
                info.AddValue("ExtraData", ExtraData);

            // Optional values.
            if (v == null || v >= new Version(3, 9, 3, 2))
            {
                info.AddValue("Vendor", Vendor);
            }
        }

        /// <summary>
        /// Gets additional data about the link.
        /// </summary>
        public abstract LinkExtraData ExtraData { get; }
    }

    /// <summary>A local version of the LinkInfo struct in native code.</summary>
    [MakeNativeStruct(@"localstreetlink_gen.h", "LocalStreetLink")]
    struct UnmanagedStreetLink
    {
        /// <summary>
        /// Field order and types must match the native LocalStreetLink struct generated into
        /// localstreetlink_gen.h.
        /// </summary>
        public int TimeZoneNum;
        public int StartZ;
        public int EndZ;
        public int LAddrRef;
        public int LAddrNRef;
        public int RAddrRef;
        public int RAddrNRef;
        public LinkExtraData ExtraData;
        public ulong LinkId;
        public int NumNames;

        public int Flags;
        public uint StartX, StartY;
        /// <summary>
        /// Points holds delta-encoded coordinates, decoded against StartX and StartY by
        /// ExtractPoints.
        /// </summary>
        public IntPtr Points;
        public int NumPoints;
        public IntPtr LZip;
        public IntPtr RZip;
        [CustomNativeType("utf8char*")]
        IntPtr pc1, pc2;
        [CustomNativeType("const utf8char**")]
        public IntPtr Names;

        [CustomNativeType(@"GeoBase::Data::StreetInfoPtr*")]
        IntPtr _siPtr;

        LatLon _pointIterator;
        IntPtr _pointIteratorNextField;
        int _pointIteratorNumPointsField;

        public unsafe void Allocate()
        {
            // Fixed-size native buffers: 10 bytes for each of pc1 and pc2, and room for 100 name
            // pointers.
            pc1  = Marshal.AllocHGlobal(10);
            pc2  = Marshal.AllocHGlobal(10);
            Names = Marshal.AllocHGlobal(100 * sizeof(IntPtr));
        }
        /// <summary>
        /// Must follow Allocate exactly once; a second call frees the same blocks twice.
        /// </summary>
        public void Free()
        {
            Marshal.FreeHGlobal(  pc1  );
            Marshal.FreeHGlobal(  pc2  );
            Marshal.FreeHGlobal(  Names);
        }
    }

    [Unobfuscated]
    partial class LocalStreetLink : StreetLink
    {
        /// <summary>
        /// Read only through Unmanaged so that EnsureInitialized runs first.
        /// </summary>
        UnmanagedStreetLink _unmanaged;

        #region modifiable storages

        TimeZone? tz;
        string[] _names;
        RouteFlag _flags;
        LatLon[] _pts;
        Rectangle? _rect;
        Street _street;
        string _vendor;

        // Gets filled for every point, and is the same for every point in a street link.
        string _lzip, _rzip;

        

        #endregion

        /// <summary>
        /// Has it been initialized.
        /// </summary>
        bool _initialized;

        /// <summary>
        /// Cached result of Distance; 0 means not computed yet.
        /// </summary>
        ushort _dist;

        /// <summary> The underlying global</summary>
        UnmanagedStreetLink Unmanaged
        {
            get
            {
                // Loads the native data lazily on first access.
                EnsureInitialized();
                return _unmanaged;
            }
        }

        void ExtractPoints()
        {
            var ptr = _unmanaged.Points;
            // The decode reads NumPoints + 1 points, so NumPoints counts the points after the
            // start point.
            var pts = GBMarshalHelper.DeDeltaPoints(ref ptr, _unmanaged.NumPoints + 1, _unmanaged.StartX, _unmanaged.StartY);

            // The start and end Z values are added into the _x field of the first and last decoded
            // points.
            pts[0]._x += (uint)_unmanaged.StartZ;
            pts[pts.Length - 1]._x += (uint)_unmanaged.EndZ;

            _pts = pts;
        }

        /// <summary>
        /// Gets the heading of the link at the end of the street.
        /// This is from the first point to the second point and doesn't take
        /// intersection or turn restrictions into account.
        /// </summary>
        internal double StartHeading(LatLon startEnd)
        {
            int start, end;
            // Compared without Z; any point other than the first is treated as the last end.
            if (startEnd.EqualsNoZ(Points[0]))
            {
                start = 0;
                end = 1;
            }
            else
            {
                // From the last point toward the second last, so the heading points into the link
                // from that end.
                start = Points.Length - 1;
                end = Points.Length - 2;
            }
            return MathUtil.GetHeading(
                Points[start],
                Points[end]);
        }

        /// <summary>
        /// Gets the heading of the link at the end of the street
        /// This is from the last point to the second last point and doesn't take
        /// intersection or turn restrictions into account.
        /// </summary>
        internal double EndHeading(LatLon startEnd)
        {
            int start, end;
            if (startEnd.EqualsNoZ(Points[0]))
            {
                // Reversed pair, so the heading points out of the link toward the given end.
                start = 1;
                end = 0;
            }
            else
            {
                start = Points.Length - 2;
                end = Points.Length - 1;
            }
            return MathUtil.GetHeading(
                Points[start],
                Points[end]);
        }

        /// <summary>
        /// Checks whether the divider of this link permits a turn at <paramref name="turnLoc"/>.
        /// </summary>
        /// <param name="turnLoc">The location of the turn.</param>
        /// <returns>False if the divider blocks the turn, otherwise true.</returns>
        internal bool CheckDivider(LatLon turnLoc)
        {
            // '1' blocks turns at the first point, '2' blocks turns at the last point, 'A' blocks
            // turns at both ends, and any other value allows the turn.
            switch(Flags.DIVIDER)
            {
                case '1':
                    if (Points[0].EqualsNoZ(turnLoc))
                        return false;
                    break;
                case '2':
                    if (Points[Points.Length - 1].EqualsNoZ(turnLoc))
                        return false;
                    break;
                case 'A':
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks only the one-way direction of toLink and flags near-reversals; divider and turn
        /// restrictions are not checked here.
        /// </summary>
        internal bool LegalTurn(List<LocalStreetLink> allLinks, LocalStreetLink toLink, Routing.IntersectionAppearance turnInt, Country country, out bool isUTurn)
        {
            isUTurn = false;
            // Overlay intersections skip the direction check and the endpoint check.
            if (!(turnInt is Routing.OverlayIntersectionAppearance))
            {
                if (toLink.Points[0].EqualsNoZ(turnInt.Location))
                {
                    if (!toLink.AllowTowards(turnInt.Location, toLink.Points[toLink.Points.Length - 1]))
                        return false;
                }
                else if (toLink.Points[toLink.Points.Length - 1].EqualsNoZ(turnInt.Location))
                {
                    if (!toLink.AllowTowards(turnInt.Location, toLink.Points[0]))
                        return false;
                }
                else
                {
                    // The turn location must be an end of toLink; otherwise the turn cannot be
                    // judged and this throws.
                    throw new GeoBaseInternalException(string.Format(@"Fatal Error: Cannot determine if turn from ({4} -> {5}) is legal when turnLoc ({0}) is not at either end of the street ({2} -> {3}). AllLinks.Count = {1}",
                                                            turnInt.Location, allLinks.Count, toLink.Points[0], toLink.Points[toLink.Points.Length - 1], Points[0], Points[Points.Length - 1]), InternalExceptions.CannotDetermineLegality);
                }
            }

            // Difference between the heading leaving the turn and the heading arriving at it,
            // folded into -180..180; for example 350 - 10 = 340 becomes -20.
            var delta = toLink.StartHeading(turnInt.Location) - EndHeading(turnInt.Location);
            if (delta < -180)
                delta += 360;
            if (delta > 180)
                delta -= 360;
            // A swing of more than 170 degrees in either direction counts as a U-turn, but the
            // turn is still returned as legal.
            if (Math.Abs(delta) > 170.0)
                isUTurn = true;

            return true;
        }

        /// <summary>
        /// Tests if it is possible to head towards a certain 
        /// point while starting at a specific point.
        /// Does not take turn restrictions into account.
        /// </summary>
        /// <param name="from">The starting point of the PathFinder.Routing operation. Must be either the start or end of this link.</param>
        /// <param name="towards">The end of this link to head towards.</param>
        /// <returns>True if it is possible to go from <paramref name="from"/> towards <paramref name="towards"/>.</returns>
        internal bool AllowTowards(LatLon from, LatLon towards)
        {
            if (!(towards.EqualsNoZ(Points[0]) || towards.EqualsNoZ(Points[Points.Length - 1])))
                throw new GeoBaseInternalException(InternalExceptions.DestinationPointNotOnLink);

            // An invalid from point is accepted and skips the endpoint check.
            if (from.IsValid && !(from.EqualsNoZ(Points[0]) || from.EqualsNoZ(Points[Points.Length - 1])))
                throw new GeoBaseInternalException(InternalExceptions.OriginPointNotOnLink);

            // 'B' means travel both ways; 'T' allows only travel toward the first point, and 'F'
            // allows only travel toward the last point.
            if (Flags.DIR_TRAVEL == 'B')
				return true; // Bidirectional.

            if (Points[0].EqualsNoZ(towards))
            {
                if (Flags.DIR_TRAVEL == 'T')
                    return true; //From end to start.
            }
            else
            {
                if (Flags.DIR_TRAVEL == 'F')
                    return true;
            }
            return false;
        }


        [Unobfuscated]
        internal ushort Distance
        {
            get
            {
                // A real length that rounds to 0 is recomputed on every call.
                if (_dist == 0)
                {
                    var distMeter = new DistanceMeter();
                    for (int i = 0; i < Points.Length; i++)
                    {
                        distMeter.Add(Points[i]);
                    }
                    // Stored in units of 2 metres, rounded and capped at 65535; for example 1001 m
                    // gives 500.5, which rounds to 501.
                    double rv = distMeter.Distance(DistanceUnit.METERS) / 2;
                    if (rv > ushort.MaxValue)
                        _dist = ushort.MaxValue;
                    else
                        _dist = (ushort)(rv + .5);
                }
                return _dist;
            }
        }

        public override bool Equals(object obj)
        {
            var l = obj as LocalStreetLink;
            if (l == null)
                return false;
            return l.linkid == linkid && l.linkno == linkno;
        }

        public override int GetHashCode()
        {
            // Mixes the same pair that Equals compares, but differently from the base class hash.
            return linkid.GetHashCode() ^ (int)linkno;
        }

        [Unobfuscated]
        internal static LocalStreetLink GetStreetLink(Routing.Intersection.Link link)
        {
            return new LocalStreetLink(link.Street, link.LinkNo);
        }

        [Unobfuscated]
        internal static LocalStreetLink GetStreetLink(FeatureInfo link_id, uint link_no)
        {
            return new LocalStreetLink(link_id, link_no);
        }

        /// <summary>
        /// Constructs a streetlink from a link ID
        /// </summary>
        /// <param name="link_id">The feature of the link.</param>
        /// <param name="link_no">The number of the link.</param>
        protected LocalStreetLink(FeatureInfo link_id, uint link_no)
        {
            linkid = link_id;
            linkno = link_no;
        }

        public override int TimeZoneNum
        {
            get
            {
                return Unmanaged.TimeZoneNum;
            }
        }

        public override TimeZone TimeZone
        {
            get
            {
                if (!tz.HasValue)
                {
                    // 255 means no time zone, and then GMT is used.
                    tz = Zennetia.GeoBase.TimeZone.GMT;
                    if (TimeZoneNum != 255)
                        tz = Zennetia.GeoBase.TimeZone.GetTimeZone((int)linkid.file, TimeZoneNum).Value;
                }
                return tz.Value;
            }
        }

        public override string[] Names
        {
            get
            {
                EnsureInitialized();
                return _names;
            }
        }

        public override RouteFlag Flags
        {
            get
            {
                // Fetched from native code on first use and then cached.
                return _flags ?? (_flags = NativeRouting.GetRouteFlag(linkid, Unmanaged.Flags));
            }
        }
        public override ulong LinkId
        {
            get
            {
                return Unmanaged.LinkId;
            }
        }

        public override LatLon[] Points
        {
            get
            {
                EnsureInitialized();
                return _pts;
            }
        }

        internal Rectangle Rectangle
        {
            get
            {
                if ( _rect == null )
                {
                    unchecked
                    {
                        // Starts with an inverted box so that the first point sets every bound.
                        Rectangle r = new Rectangle()
                        {
                            x1 = uint.MaxValue,
                            y1 = uint.MaxValue,
                            x2 = 0,
                            y2 = 0,
                        };

                        GeoBaseUtil.CalcBoundingBox(ref r, Points);
                        _rect = r;
                    }
                }
                return _rect.Value;
            }
        }

        public override int Z_Start
        {
            get
            {
                return Unmanaged.StartZ;
            }
        }

        public override int Z_End
        {
            get
            {
                return Unmanaged.EndZ;
            }
        }

        public override int LAddrRef
        {
            get
            {
                return Unmanaged.LAddrRef;
            }
        }

        public override string LPostcode
        {
            get
            {
                EnsureInitialized();
                return _lzip;
            }
        }

        public override string RPostcode
        {
            get
            {
                EnsureInitialized();
                return _rzip;
            }
        }

        public override int LAddrNRef
        {
            get
            {
                return Unmanaged.LAddrNRef;
            }
        }

        public override int RAddrRef
        {
            get
            {
                return Unmanaged.RAddrRef;
            }
        }

        public override int RAddrNRef
        {
            get
            {
                return Unmanaged.RAddrNRef;
            }
        }

        public override Street Street
        {
            get
            {
                return _street ?? (_street = GBMarshalHelper.QueryStreet(linkid));
            }
        }

        

        public override LinkExtraData ExtraData
        {
            get
            {
                return Unmanaged.ExtraData;
            }
        }

        public override string Vendor
        {
            get
            {
                // The vendor name comes from the repository that owns the data file of the link,
                // fetched once and cached.
                return _vendor ?? (_vendor = SimpleRepository.FindRepository(linkid.file).VendorName);
            }
        }

        [Unobfuscated]
        protected struct LocalStreetLinkId
        {
            [Unobfuscated]
            public FeatureInfo linkid;

            [Unobfuscated]
            public uint linkno;

            public LocalStreetLinkId(FeatureInfo id, uint no)
            {
                linkid = id;
                linkno = no;
            }
        }
    }
}
