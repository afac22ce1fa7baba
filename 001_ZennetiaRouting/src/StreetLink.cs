using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.Routing.Internal;

namespace Zennetia.Routing
{
    /// <summary>
    ///     The simplest IStreetLink implementation. Holds points, but only provides a very simple StreetInfo
    ///     and cannot contain links.
    /// </summary>
    public class PointsOnlyStreetLink : IStreetLink
    {
        #region Constructors

        /// <summary>
        /// Internal, so only this library creates links without street details.
        /// </summary>
        internal PointsOnlyStreetLink(ImmutableList<LatLon> points, TimeSpan time)
        {
            // A link needs at least one segment. With two or more points, First and Last always
            // differ in index, and heading code can read the final segment.
            if (points == null || points.Count < 2)
            {
                throw new ArgumentException("StreetLinks require at least 2 points.");
            }
            Points = points;
            Time = time;
        }

        #endregion
        #region IStreetLink

        /// <summary>
        ///     Gets the points that make up the shape of the link.
        /// </summary>
        /// <value> The points that make up the shape of the link. </value>
        public ImmutableList<LatLon> Points { get; }

        /// <summary>
        ///     Gets the street information for this link.
        /// </summary>
        /// <value> The street information for this link. </value>
        public IStreetInfo StreetInformation => StreetInfo.Empty;

        /// <summary>
        ///     Gets a list of links known to be connected to the first point in this link.
        ///     The last point in a connected link should be the fist point in this link.
        /// </summary>
        public ImmutableList<IStreetLink> KnownStreetsConnectedToStart => ImmutableList.Create<IStreetLink>();

        /// <summary>
        ///     Gets a list of links known to be connected to the last point in this link.
        ///     The first point in a connected link should be the last point in this link.
        /// </summary>
        public ImmutableList<IStreetLink> KnownStreetsConnectedToEnd => ImmutableList.Create<IStreetLink>();

        /// <summary>
        ///     Gets the time expected to take to pass through the link.
        /// </summary>
        /// <value> The time expected to take to pass through the link. </value>
        public TimeSpan Time { get; }

        #endregion

        #region Overrides

        /// <summary>
        ///     Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj"> The object to compare with this instance. </param>
        /// <returns>
        ///     <c> true </c> if the specified object is equal to this instance; otherwise, <c> false </c> .
        /// </returns>
        public override bool Equals(object obj)
        {
            // A null or unrelated object becomes null here, which the typed Equals turns into
            // false.
            var other = obj as PointsOnlyStreetLink;
            return Equals(other);
        }

        /// <summary>
        ///     Determines whether the specified <see cref="PointsOnlyStreetLink" /> is equal to this instance.
        /// </summary>
        /// <param name="other"> The <see cref="PointsOnlyStreetLink" /> to compare with this instance. </param>
        /// <returns>
        ///     <c> true </c> if the specified <see cref="PointsOnlyStreetLink" /> is equal to this instance; otherwise, <c> false </c> .
        /// </returns>
        public bool Equals(PointsOnlyStreetLink other)
        {
            if (other == null)
            {
                return false;
            }
            // Point order matters: a link and its reverse are not equal.
            if (!Points.SequenceEqual(other.Points))
            {
                return false;
            }
            if (Time != other.Time)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Serves as a hash function for a particular type.
        /// </summary>
        /// <returns> A hash code for the current <see cref="PointsOnlyStreetLink" /> . </returns>
        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares, in point order.
            return HashUtils.CombineHashCodes(
                HashUtils.GetHashCode(Time),
                Points.Select(p => HashUtils.GetHashCode(p)).ToArray());
        }

        /// <summary>
        ///     Converts this link to string representation
        /// </summary>
        /// <returns> </returns>
        public override string ToString()
        {
            // The constructor guarantees at least two points, so neither end falls back to a
            // default.
            return
                $"{Points.FirstOrDefault().ToStringWithZ()} to {Points.LastOrDefault().ToStringWithZ()}.";
        }
        
        /// <summary>
        /// Gets the headings to known streets connected to end.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<double> GetHeadingsToKnownStreetsConnectedToEnd()
        {
            // There are no known neighbours, so there are no headings.
            return Enumerable.Empty<double>();
        }

        #endregion
    }

    /// <summary>
    ///     An IStreetInfo implemented in standard, concrete terms.
    /// </summary>
    public class StreetInfo : IStreetInfo
    {
        /// <summary>
        /// Sets are ordered by the underlying enum number, so the order in which flags are supplied
        /// does not affect equality.
        /// </summary>
        private class RoadFlagComparer : IComparer<RoadFlags>
        {
            public int Compare(RoadFlags x, RoadFlags y) => ((int) x).CompareTo((int) y);
        }

        /// <summary>
        /// Same as the flag ordering: allowed vehicles sort by enum number, and duplicates collapse
        /// to one entry.
        /// </summary>
        private class VehiTypeComparer : IComparer<VehicleType>
        {
            public int Compare(VehicleType x, VehicleType y) => ((int) x).CompareTo((int) y);
        }

        internal static StreetInfo Empty { get; }

        /// <summary>
        /// Placeholder details: on-street, functional class 4, open in both directions, no flags,
        /// no vehicles, no names, and empty place strings.
        /// </summary>
        static StreetInfo() => Empty = new StreetInfo(null, null, true, 4, true, true, null, string.Empty, string.Empty,
                                                      string.Empty);

        /// <summary>
        ///     Creates a new street information object using the supplied values.
        /// </summary>
        /// <param name="flags"> </param>
        /// <param name="vehicles"> </param>
        /// <param name="onStreet"> </param>
        /// <param name="funcClass"> </param>
        /// <param name="travelForward"> </param>
        /// <param name="travelBackward"> </param>
        /// <param name="names"> </param>
        /// <param name="city"> </param>
        /// <param name="region"> </param>
        /// <param name="county"> </param>
        /// <returns> </returns>
        public StreetInfo(IEnumerable<RoadFlags> flags, IEnumerable<VehicleType> vehicles, bool onStreet,
                          uint funcClass, bool travelForward, bool travelBackward, IEnumerable<string> names,
                          string city, string region, string county)
        {
            // Sorting into a set makes {B, A} equal to {A, B} in Equals and hash, and drops
            // repeated flags. Null means no flags.
            Flags = flags != null ? flags.ToImmutableSortedSet(new RoadFlagComparer()) : Enumerable.Empty<RoadFlags>();
            AllowedVehicles = vehicles != null
                                  ? vehicles.ToImmutableSortedSet(new VehiTypeComparer())
                                  : Enumerable.Empty<VehicleType>();
            OnStreet = onStreet;
            FunctionalClass = funcClass;
            TravelForward = travelForward;
            TravelBackward = travelBackward;
            // Names are kept in the given order and are not de-duplicated. The first one becomes
            // PrimaryName.
            Names = names ?? Enumerable.Empty<string>();
            // City, region and county may be null. Equals treats null and empty as different.
            City = city;
            Region = region;
            County = county;
        }

        /// <summary>
        ///     A list of properties associated with this link.
        /// </summary>
        /// <value> A list of properties associated with this link. </value>
        public IEnumerable<RoadFlags> Flags { get; }

        /// <summary>
        ///     Gets a list of vehicles allowed to travel on this link.
        /// </summary>
        /// <value> A list of vehicles allowed to travel on this link. </value>
        public IEnumerable<VehicleType> AllowedVehicles { get; }

        /// <summary>
        ///     Whether the link is on street as opposed to off street.
        /// </summary>
        /// <value> Whether the link is on street as opposed to off street. </value>
        public bool OnStreet { get; }

        /// <summary>
        ///     The functional value classification for this link.
        /// </summary>
        /// <value> The functional value classification for this link. </value>
        public uint FunctionalClass { get; }

        /// <summary>
        ///     Returns <see langword="true" /> if the link can be travelled forwards.
        ///     Returns <see langword="false" /> if the link cannot be travelled forwards.
        /// </summary>
        /// <value> <see langword="true" /> if link can be travelled forwards. </value>
        public bool TravelForward { get; }

        /// <summary>
        ///     Returns <see langword="true" /> if the link can be travelled backwards.
        ///     Returns <see langword="false" /> if the link cannot be travelled backwards.
        /// </summary>
        /// <value> <see langword="true" /> if link can be travelled backwards. </value>
        public bool TravelBackward { get; }

        /// <summary>
        ///     The names associated with this street.
        /// </summary>
        /// <value> The names. </value>
        public IEnumerable<string> Names { get; }

        /// <summary>
        ///     The primary street name.
        /// </summary>
        /// <value> The primary street name. </value>
        public string PrimaryName => Names.Any() ? Names.First() : string.Empty;

        /// <summary>
        ///     The city this link belongs to.
        /// </summary>
        /// <value> The city this link belongs to. </value>
        public string City { get; }

        /// <summary>
        ///     The region, state, or province this link belongs to.
        /// </summary>
        /// <value> The region, state, or province this link belongs to. </value>
        public string Region { get; }

        /// <summary>
        ///     The county, district, or parish this link belongs to.
        /// </summary>
        /// <value> The county, district, or parish this link belongs to. </value>
        public string County { get; }

        #region Overrides

        /// <summary>
        ///     Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj"> The object to compare with this instance. </param>
        /// <returns>
        ///     <c> true </c> if the specified object is equal to this instance; otherwise, <c> false </c> .
        /// </returns>
        public override bool Equals(object obj)
        {
            var other = obj as StreetInfo;
            return Equals(other);
        }

        /// <summary>
        ///     Determines whether the specified <see cref="StreetInfo" /> is equal to this instance.
        /// </summary>
        /// <param name="obj"> The <see cref="StreetInfo" /> to compare with this instance. </param>
        /// <returns>
        ///     <c> true </c> if the specified <see cref="StreetInfo" /> is equal to this instance; otherwise, <c> false </c> .
        /// </returns>
        public bool Equals(StreetInfo other)
        {
            if (other == null)
            {
                return false;
            }
            // The sets are sorted, so SequenceEqual compares them as sets. Names, further down,
            // are compared in order.
            if (!AllowedVehicles.SequenceEqual(other.AllowedVehicles))
            {
                return false;
            }
            if (City != other.City)
            {
                return false;
            }
            if (County != other.County)
            {
                return false;
            }
            if (!Flags.SequenceEqual(other.Flags))
            {
                return false;
            }
            if (FunctionalClass != other.FunctionalClass)
            {
                return false;
            }
            if (!Names.SequenceEqual(other.Names))
            {
                return false;
            }
            if (OnStreet != other.OnStreet)
            {
                return false;
            }
            if (Region != other.Region)
            {
                return false;
            }
            if (TravelBackward != other.TravelBackward)
            {
                return false;
            }

            return TravelForward == other.TravelForward;
        }

        /// <summary>
        ///     Serves as a hash function for a particular type.
        /// </summary>
        /// <returns> A hash code for the current <see cref="StreetInfo" /> . </returns>
        public override int GetHashCode()
        {
            // Each collection adds one hash per element, so the combined hash depends on element
            // order as Equals does.
            var hashCodes = new List<int?>
            {
                HashUtils.GetHashCode(County),
                HashUtils.GetHashCode(FunctionalClass),
                HashUtils.GetHashCode(OnStreet),
                HashUtils.GetHashCode(Region),
                HashUtils.GetHashCode(TravelBackward),
                HashUtils.GetHashCode(TravelForward)
            };
            hashCodes.AddRange(AllowedVehicles.Select(v => HashUtils.GetHashCode(v)).ToArray());
            hashCodes.AddRange(Flags.Select(f => HashUtils.GetHashCode(f)).ToArray());
            hashCodes.AddRange(Names.Select(n => HashUtils.GetHashCode(n)).ToArray());
            // City goes in as the first hash, and every other field follows it.
            return HashUtils.CombineHashCodes(HashUtils.GetHashCode(City), hashCodes.ToArray());
        }

        /// <summary>
        ///     Converts this link to string representation
        /// </summary>
        /// <returns> </returns>
        public override string ToString()
        {
            var unknownString = string.Empty;

            // Parts are appended name, city, county, region, and the text stops at the first blank
            // one. For example name "Main St", a blank city and county "X" give just "Main St".
            if (string.IsNullOrWhiteSpace(PrimaryName))
                return unknownString;

            unknownString += $"{PrimaryName}";

            if (string.IsNullOrWhiteSpace(City))
                return unknownString;

            unknownString += $", {City}";

            if (string.IsNullOrWhiteSpace(County))
                return unknownString;

            unknownString += $", {County}";

            if (string.IsNullOrWhiteSpace(Region))
                return unknownString;

            unknownString += $", {Region}";

            return unknownString;
        }

        #endregion
    }

    /// <summary>
    ///     A concrete implementation of a street link.
    /// </summary>
    public class StreetLink : IStreetLink
    {
        /// <summary>
        ///     Instantiates a new instance of the StreetLink class.
        /// </summary>
        /// <param name="points"> The points that comprise this link. </param>
        /// <param name="info"> Information about the street this link represents. </param>
        /// <param name="adjacentToStart"> Links connected to the start point. </param>
        /// <param name="adjacentToEnd"> Links connected to the end point. </param>
        /// <param name="time"> </param>
        public StreetLink(ImmutableList<LatLon> points, IStreetInfo info, ImmutableList<IStreetLink> adjacentToStart,
                          ImmutableList<IStreetLink> adjacentToEnd, TimeSpan time)
        {
            // Points is not checked here. Validate, called last, rejects a null or too-short list
            // after the fields are set.
            Points = points;
            StreetInformation = info;
            // A null neighbour list is treated as no neighbours.
            KnownStreetsConnectedToStart = adjacentToStart?? ImmutableList.Create<IStreetLink>();
            KnownStreetsConnectedToEnd = adjacentToEnd?? ImmutableList.Create<IStreetLink>();
            Time = time;
            // Must run after every field is assigned, because it reads the properties rather than
            // the arguments.
            Validate();
        }

        /// <summary>
        ///     Validates the passed in parameters during construction.
        /// </summary>
        private void Validate()
        {
            //Validate that Point lists are correct.
            if ((Points == null) || (Points.Count < 2))
            {
                throw new ArgumentException("StreetLinks require at least 2 points.");
            }

            var startPoint = Points.First();
            foreach (var link in KnownStreetsConnectedToStart)
            {
                var testStart = link.Points.First();
                var testEnd = link.Points.Last();

                // A neighbour may touch this link at either of its own ends, so neighbours in both
                // directions are accepted. Points must match exactly.
                if ((startPoint != testStart) && (startPoint != testEnd))
                {
                    throw new ArgumentException(string.Format("Adjacent Links to start must start or end with the first point: {0}", startPoint.ToStringWithZ()));
                }
            }

            var endPoint = Points.Last();
            foreach (var link in KnownStreetsConnectedToEnd)
            {
                var testStart = link.Points.First();
                var testEnd = link.Points.Last();

                if ((endPoint != testStart) && (endPoint != testEnd))
                {
                    throw new ArgumentException(string.Format("Adjacent Links to end must start or end with the last point: {0}", endPoint.ToStringWithZ()));
                }
            }
        }

        /// <summary>
        /// Gets the headings to known streets connected to end.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<double> GetHeadingsToKnownStreetsConnectedToEnd()
        {
            var headingList = new List<double>();
            // Direction of travel on the final segment as it arrives at the end point.
            var prevHeading = MathUtil.GetHeading(Points[Points.Count - 2], Points[Points.Count - 1]);
            foreach (var link in KnownStreetsConnectedToEnd)
            {
                // Stays 0 only if a neighbour touches neither end. Validate already rejects that
                // case in the constructor.
                var headingNext = 0.0;
                if (link.Points.Last() == Points.Last())
                {
                    // The neighbour ends here, so its last segment is read backwards to get the
                    // heading leaving the junction.
                    headingNext = MathUtil.GetHeading(link.Points[link.Points.Count - 1], link.Points[link.Points.Count - 2]);
                }
                else if (link.Points.First() == Points.Last())
                {
                    // The neighbour starts here, so its first segment already points away from the
                    // junction.
                    headingNext = MathUtil.GetHeading(link.Points[0], link.Points[1]);
                }
                // One entry per neighbour, in the order of KnownStreetsConnectedToEnd.
                headingList.Add(MathUtil.HeadingDiff(prevHeading, headingNext));
            }
            return headingList;
        }

        /// <summary>
        ///     Gets the points that make up the shape of the link.
        /// </summary>
        /// <value> The points that make up the shape of the link. </value>
        public ImmutableList<LatLon> Points { get; }

        /// <summary>
        ///     Gets the street information for this link.
        /// </summary>
        /// <value> The street information for this link. </value>
        public IStreetInfo StreetInformation { get; }

        /// <summary>
        ///     Gets a list of links known to be connected to the first point in this link.
        ///     The last point in a connected link should be the fist point in this link.
        /// </summary>
        public ImmutableList<IStreetLink> KnownStreetsConnectedToStart { get; }

        /// <summary>
        ///     Gets a list of links known to be connected to the last point in this link.
        ///     The first point in a connected link should be the last point in this link.
        /// </summary>
        public ImmutableList<IStreetLink> KnownStreetsConnectedToEnd { get; }

        /// <summary>
        ///     Gets the time expected to take to pass through the link.
        /// </summary>
        /// <value> The time expected to take to pass through the link. </value>
        public TimeSpan Time { get; }

        #region Overrides

        /// <summary>
        ///     Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj"> The object to compare with this instance. </param>
        /// <returns>
        ///     <c> true </c> if the specified object is equal to this instance; otherwise, <c> false </c> .
        /// </returns>
        public override bool Equals(object obj)
        {
            var other = obj as StreetLink;
            return Equals(other);
        }

        /// <summary>
        ///     Determines whether the specified <see cref="StreetLink" /> is equal to this instance.
        /// </summary>
        /// <param name="other"> The <see cref="StreetLink" /> to compare with this instance. </param>
        /// <returns>
        ///     <c> true </c> if the specified <see cref="StreetLink" /> is equal to this instance; otherwise, <c> false </c> .
        /// </returns>
        public bool Equals(StreetLink other)
        {
            if (other == null)
            {
                return false;
            }

            if (!Points.SequenceEqual(other.Points))
            {
                return false;
            }
            // The neighbour lists are not compared, so links differing only in their known
            // connections are equal.
            if (!StreetInformation.Equals(other.StreetInformation))
            {
                return false;
            }
            if (Time != other.Time)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Serves as a hash function for a particular type.
        /// </summary>
        /// <returns> A hash code for the current <see cref="StreetLink" /> . </returns>
        public override int GetHashCode()
        {
            // Neighbours are left out of the hash too, matching Equals.
            return HashUtils.CombineHashCodes(
                HashUtils.GetHashCode(Time),
                HashUtils.CombineHashCodes(HashUtils.GetHashCode(StreetInformation),
                                           Points.Select(p => HashUtils.GetHashCode(p)).ToArray()));
        }

        /// <summary>
        ///     Converts this link to string representation
        /// </summary>
        /// <returns> </returns>
        public override string ToString()
        {
            var infoString = StreetInformation.ToString();

            // When the street details print as blank, only the two end points are shown.
            return
                $"{(string.IsNullOrWhiteSpace(infoString) ? string.Empty : $"{infoString} spanning: ")}{Points.FirstOrDefault().ToStringWithZ()} to {Points.LastOrDefault().ToStringWithZ()}.";
        }

        #endregion
    }
}
