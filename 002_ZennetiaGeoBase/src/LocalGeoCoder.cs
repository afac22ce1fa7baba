/*
 * Turns addresses into coordinates and coordinates into addresses, using the installed street data
 * with an optional external geocoder as a fallback. Each forward request is split into an internal
 * coder and an external coder delegate, and PerformGeoCode runs them in that order and stamps the
 * raw input on every result. The internal path picks the data files and parser for the country,
 * parses the text into parallel arrays of native search records and StreetAddressMatch objects,
 * fixes state and postcode fields, then searches and ranks the results. Reverse lookups can also
 * attach a lazily computed cross street, found either by a heading-based walk over nearby links or
 * by a native call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase
{
    public class LocalGeoCoder
    {
        /// <summary>
        /// Process-wide instance wired to the production external geocoders and desktop geocoder;
        /// the public static entry points all go through it.
        /// </summary>
        static readonly LocalGeoCoder __instance = new LocalGeoCoder();

        /// <summary>
        /// Both collaborators are set once in the constructor, so a test instance can swap in its
        /// own external and internal geocoding back ends.
        /// </summary>
        IExternalGeocoders _externalGeocoders;
        IGeoCoderIntDesktop _geoCoderIntDesktop;
        
        internal static LocalGeoCoder Instance
        {
            get
            {
                return __instance;
            }
        }

        /// <summary>
        /// Builds a separate instance with injected collaborators; it does not touch the shared
        /// singleton.
        /// </summary>
        internal static LocalGeoCoder TestInstance(IExternalGeocoders externalGeocoders, IGeoCoderIntDesktop geoCoderIntDesktop)
        {
            return new LocalGeoCoder(externalGeocoders, geoCoderIntDesktop);
        }

        LocalGeoCoder()
            : this(ExternalGeocoders.Instance, GeoCoderIntDesktop.Instance)
        {
        }

        /// <summary>
        /// Separators tried on the normalized one-line input to spot a cross-street query; each
        /// keeps its surrounding spaces, so a word such as "Anderson" is not split.
        /// </summary>
        readonly string[] crossSplitters = new[] { " & ", " et ", " and " };

        LocalGeoCoder(IExternalGeocoders externalGeocoders, IGeoCoderIntDesktop geoCoderIntDesktop)
        {
            _externalGeocoders = externalGeocoders;
            _geoCoderIntDesktop = geoCoderIntDesktop;
        }

        /// <summary>
        /// Fallback coder; it reports only addresses, with no failure message.
        /// </summary>
        delegate void ExternalCoder(out GeocodeAddress[] addresses);
        /// <summary>
        /// Coder backed by the local data; it reports addresses plus a message that is empty unless
        /// nothing was found.
        /// </summary>
        internal delegate void InternalCoder(out GeocodeAddress[] addresses, out string failedMessage);

        /// <summary>
        /// Upper bound on the trimmed address length; longer input raises AddressIsTooLongException
        /// before any parsing.
        /// </summary>
        const int MaxAddressLength = 65535;
        /// <summary>
        /// Queries with more words than this are not handed to the parser at all; SafeParse returns
        /// empty arrays instead.
        /// </summary>
        const int MaxWordsInQuery = 16;

        /// <summary>
        /// Each reverse entry point checks the geocoding licence before calling into the native
        /// helper, so a missing licence fails before any lookup.
        /// </summary>
        [Obsolete("Please use Zennetia.GeoBase.GeoCoder")]
        public static Address ReverseGeoCode(LatLon location)
        {
            GeoBaseLicense.CheckCanGeoCode();

            return GBMarshalHelper.ReverseGeocode(location);
        }

        internal static Address ReverseGeoCode(ReverseGeoCodeArgs args)
        {
            GeoBaseLicense.CheckCanGeoCode();

            return GBMarshalHelper.ReverseGeocode(args.Location);
        }

        /// <summary>
        /// Returns null when the native lookup finds nothing. Otherwise the plain address is always
        /// filled, and the link, intersection, time zone and cross street are added only when the
        /// match did not come from the global fallback.
        /// </summary>
        internal static GeoCodeFull ReverseGeoCodeFull(ReverseGeoCodeArgs args)
        {
            GeoBaseLicense.CheckCanGeoCode();

            AddrFullInfo addr = GBMarshalHelper.ReverseGeoCodeFull(args, GBMarshalHelper.ZLevelInfo.NoZLevel);
            if (addr == null)
            {
                return null;
            }

            var result = new GeoCodeFull();

            result.Address = addr.gcAddressPlain;
            // The caller's coordinate is kept as the raw input, so the result shows what was asked
            // for, not only where it snapped.
            result.Address.RawAddress = new OneLineAddressData { Location = args.Location };

            // A global-fallback match has no street link behind it, so the link-based fields stay
            // at their defaults.
            if (!addr.globalFallback)
            {
                result.Intersection = addr.Intersection;
                result.Location = addr.Location;
                result.TimeZone = TimeZone.GetTimeZone((int)addr.LinkId.file, addr.TimeZoneNum);
                LocalStreetLink streetLink = LocalStreetLink.GetStreetLink(addr.LinkId, addr.LinkNo);
                result.StreetLink = streetLink;
                result.heading = args.Heading;
                // The cross street is not computed here; the lazy wrapper defers the link walk
                // until a caller first asks for it.
                result.LazyCrossStreet = FindCrossStreet(
                    streetLink,
                    result.Intersection,
                    args.Heading,
                    args.CrossStreetDist);
            }

            return result;
        }

        /// <summary>
        /// Returns null when reverse geocoding finds nothing or the match has no street link.
        /// </summary>
        internal static LogicalStreetLink ReverseGeoCodeToLink(ReverseGeoCodeArgs args)
        {
            LogicalStreetLink result = null;

            GeoCodeFull addr = ReverseGeoCodeFull(args);
            if (addr != null && addr.StreetLink != null)
            {
                result = LogicalStreetLink.Get(addr.StreetLink);
            }

            return result;
        }

        /// <summary>
        /// Wraps the cross-street search in a LazyInstance so the cost is paid only on first
        /// access; the result is null when no cross street is found.
        /// </summary>
        static LazyInstance<CrossStreet> FindCrossStreet(LocalStreetLink streetLink, LatLon intersection, double heading, double crossStreetDist)
        {
            LatLon crossIntersection = LatLon.Empty;
            // The repository is per thread, and the deferred delegate may run later on another
            // thread, so the current one is captured here and reinstated with WithRepository
            // inside the delegate.
            var repo = Repository.CurrentThreadRepository;
            var objInstance = new LazyInstance<CrossStreet>(delegate
                                                                {
                                                                    using (new WithRepository(repo))
                                                                    {
                                                                        // Headings below 1000 use the managed neighbour-link
                                                                        // search below; any value of 1000 or more goes to
                                                                        // the native cross-street call, which also takes the
                                                                        // search distance.
                                                                        if (heading < 1000)
                                                                        {
                                                                            Street crossStreet = FindHeadingBasedCrossStreet(
                                                                                streetLink,
                                                                                intersection,
                                                                                heading,
                                                                                out crossIntersection);

                                                                            if (crossStreet != null)
                                                                            {
                                                                                return new CrossStreet(crossStreet, crossIntersection);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            FeatureInfo crossStreetInfo = FeatureInfo.Unknown;

                                                                            GBInterop.GeoBaseGetCrossStreet(
                                                                                streetLink.linkid,
                                                                                intersection,
                                                                                ref crossStreetInfo,
                                                                                crossStreetDist,
                                                                                heading,
                                                                                ref crossIntersection);

                                                                            // A file or offset equal to uint.MaxValue is treated
                                                                            // as no cross street, so the method falls through to
                                                                            // null.
                                                                            if (crossStreetInfo.file < uint.MaxValue && crossStreetInfo.offset < uint.MaxValue)
                                                                            {
                                                                                Street cstreet = GBMarshalHelper.QueryStreet(crossStreetInfo);
                                                                                return new CrossStreet(cstreet, crossIntersection);
                                                                            }
                                                                        }
                                                                    }

                                                                    return null;
                                                                });

            return objInstance;
        }

        /// <summary>
        /// Searches the given link first, which also gathers neighbouring links that carry the same
        /// street name, then searches each of those once more. The closest hit by the distance
        /// FindCrossStreetOnLink reports wins. Only one level of neighbours is searched, because
        /// the inner calls pass a null list.
        /// </summary>
        static Street FindHeadingBasedCrossStreet(LocalStreetLink streetLink, LatLon intersection, double heading, out LatLon crossStreetIntersection)
        {
            var crossLinks = new List<LocalStreetLink>();
            LocalStreetLink mainLink = null;
            double mainDist = 0;
            var mainIntersection = LatLon.Empty;

            double dist;
            LatLon portn;

            LocalStreetLink crossLink = FindCrossStreetOnLink(streetLink, crossLinks, intersection, heading, out dist, out portn);

            if (crossLink != null)
            {
                mainLink = crossLink;
                mainDist = dist;
                mainIntersection = portn;
            }

            // If the first search found nothing, FindCrossStreetOnLink has already cleared
            // crossLinks, so this loop does nothing.
            foreach (var xl in crossLinks)
            {
                crossLink = FindCrossStreetOnLink(xl, null, intersection, heading, out dist, out portn);

                if (crossLink != null)
                {
                    // The comparison is strict, so on equal distances the earlier result is kept,
                    // and the link's own result beats its neighbours.
                    if (mainLink == null || dist < mainDist)
                    {
                        mainLink = crossLink;
                        mainDist = dist;
                        mainIntersection = portn;
                    }
                }
            }
            crossStreetIntersection = mainIntersection;
            if (mainLink == null)
            {
                return null;
            }
            return mainLink.Street;
        }

        /// <summary>
        /// Finds a cross street on a particular link
        /// </summary>
        /// <param name="localStreetLink">Link to find the cross street on.</param>
        /// <param name="matchingLinks">Links on equal headings are added here.</param>
        /// <param name="intersection">Heading point.</param>
        /// <param name="heading">heading to look for.</param>
        /// <param name="dist">Distance to cross street.</param>
        /// <param name="crossStreetIntersection">Intersection of the cross street.</param>
        /// <returns>A distance and a cross street.</returns>
        static LocalStreetLink FindCrossStreetOnLink(LocalStreetLink localStreetLink, List<LocalStreetLink> matchingLinks, LatLon intersection, double heading, out double dist, out LatLon crossStreetIntersection)
        {
            int pos;
            // Distance reports through pos the index of the segment start used below; both pos and
            // pos + 1 must be valid point indices, so the link needs at least two points.
            MathUtil.Distance(localStreetLink.Points, out pos, intersection);
            double linkHeading = MathUtil.GetHeading(localStreetLink.Points[pos], localStreetLink.Points[pos + 1]);

            // The absolute angle between the travel heading and the segment's direction from its
            // first point toward its last decides which ends are worth searching.
            double headDiff = Math.Abs(MathUtil.HeadingDiff(heading, linkHeading));

            bool findBefore = true,
                findAfter = true;

            // Travelling along the link within 30 degrees means the cross street lies ahead,
            // toward the last point, so the first end is skipped. Past 150 degrees the travel runs
            // against the link, so the last end is skipped. Between those values both ends are
            // searched. For example, heading 90 on a segment at 80 gives 10, so only the last end
            // is searched.
            if (headDiff < 30)
            {
                findBefore = false;
            }
            else if (headDiff > 150)
            {
                findAfter = false;
            }

            // if intersection is at end of the table we can't look in that direction.
            if (pos == 0 || pos == localStreetLink.Points.Length - 2)
            {
                double distFrac;
                // distFrac is where the point projects along the end segment: below 0 is before
                // its start and above 1 is past its end. If the point lies beyond the link's end,
                // no direction is ruled out and both ends are searched again.
                MathUtil.QuickDistanceFromPointToLine(intersection, localStreetLink.Points[pos], localStreetLink.Points[pos + 1], DistanceUnit.DEGREES, out distFrac);
                if (pos == 0 && distFrac < 0)
                {
                    findBefore = true;
                    findAfter = true;
                }
                else if (pos == localStreetLink.Points.Length - 2 && distFrac > 1)
                {
                    findBefore = true;
                    findAfter = true;
                }
            }

            LocalStreetLink s1 = null,
                s2 = null;

            LatLon lat1 = LatLon.Empty,
                    lat2 = LatLon.Empty;

            double d1 = 0,
                   d2 = 0;

            // Check links at the first end.
            if (findBefore)
            {
                // d1 is the distance along the link from the first point through each vertex up to
                // pos and then to the query point, in meters.
                s1 = FindCrossStreetAtEnd(localStreetLink.Names, localStreetLink.FirstPoint, matchingLinks);
                lat1 = localStreetLink.FirstPoint;
                var dm = new DistanceMeter();
                for (int i = 0; i <= pos; i++)
                {
                    dm.Add(localStreetLink.Points[i]);
                }
                dm.Add(intersection);

                d1 = dm.Distance(DistanceUnit.METERS);
            }

            // Check links at the second end.
            if (findAfter)
            {
                // d2 runs from the query point through every vertex after pos to the last point,
                // so d1 and d2 measure the two ways off the link from the same spot.
                s2 = FindCrossStreetAtEnd(localStreetLink.Names, localStreetLink.LastPoint, matchingLinks);
                lat2 = localStreetLink.LastPoint;
                var dm = new DistanceMeter();
                dm.Add(intersection);
                for (int i = pos + 1; i < localStreetLink.Points.Length; i++)
                {
                    dm.Add(localStreetLink.Points[i]);
                }
                d2 = dm.Distance(DistanceUnit.METERS);
            }

            // Return the closest to the intersection.
            if (s1 != null && s2 != null)
            {
                // On equal distances the last end wins, because only a strictly smaller d1 selects
                // the first end.
                if (d1 < d2)
                {
                    dist = d1;
                    crossStreetIntersection = lat1;
                    return s1;
                }
                dist = d2;
                crossStreetIntersection = lat2;
                return s2;
            }
            if (s1 != null)
            {
                dist = d1;
                crossStreetIntersection = lat1;
                return s1;
            }
            if (s2 != null)
            {
                dist = d2;
                crossStreetIntersection = lat2;
                return s2;
            }

            dist = 0;
            crossStreetIntersection = LatLon.Empty;

            // When neither end gives a cross street, the same-name links gathered for the caller
            // are dropped, so the caller does not go on to search the neighbours.
            if (matchingLinks != null)
            {
                matchingLinks.Clear();
            }

            return null;
        }

        /// <summary>
        /// Radius in meters, used both to size the query box and to decide which link ends count as
        /// touching the point.
        /// </summary>
        const double CrossStreetSearchRadius = 40;

        /// <summary>
        /// Finds a cross street on an end point.
        /// </summary>
        /// <param name="names">The names to match.</param>
        /// <param name="latLon"></param>
        /// <param name="matchingLinks">Any link matching names added to this parameter. This is done for links on equal headings.</param>
        /// <returns>The first link not matching the names that has that one end at latLon</returns>
        static LocalStreetLink FindCrossStreetAtEnd(string[] names, LatLon latLon, List<LocalStreetLink> matchingLinks)
        {
            var bbox = new BoundingBox();
            bbox.Add(latLon);
            // The radius is converted to degrees and added around the single point, so the box
            // roughly covers everything within 40 meters and DataQuery can return candidate links.
            bbox.Inflate(MathUtil.ConvertUnits(CrossStreetSearchRadius, DistanceUnit.METERS, DistanceUnit.DEGREES));
            StreetLink[] links = DataQuery.QueryLinks(bbox);

            LocalStreetLink crossStreet = null;

            // Find first link with an endpoint at latLon
            foreach (StreetLink link in links)
            {
                // A link is kept only if at least one of its end points lies within the radius;
                // links passing nearby with both ends farther away are skipped.
                if (link.FirstPoint.DistanceTo(latLon, DistanceUnit.METERS) > CrossStreetSearchRadius)
                {
                    if (link.LastPoint.DistanceTo(latLon, DistanceUnit.METERS) > CrossStreetSearchRadius)
                    {
                        continue;
                    }
                }
                // 'names' is the names of the first street we intersect. Those links that match don't count.
                bool found = false;
                foreach (string name in names)
                {
                    foreach (string linkName in link.Names)
                    {
                        // Names match when either one starts with the other, so "Main" and "Main
                        // St" count as the same street, while "Maine" does not match "Main St".
                        if (name.IndexOf(linkName) == 0 || linkName.IndexOf(name) == 0)
                        {
                            found = true;
                            break;
                        }
                    }
                }
                if (found)
                {
                    // Store valid link names if specifed.
                    if (matchingLinks != null)
                    {
                        matchingLinks.Add((LocalStreetLink)link);
                    }
                }
                else
                {
                    // a link with no names on the far side?
                    if (link.Names.Length != 0)
                    {
                        // if no name match, then check if the link end at the intersection
                        if (link.FirstPoint == latLon || link.LastPoint == latLon)
                        {
                            // A different-named link only qualifies when one of its ends equals
                            // the point exactly; the 40 meter test above only pre-filters. Each
                            // qualifying link overwrites crossStreet, so the last one in query
                            // order is returned.
                            crossStreet = (LocalStreetLink)link;
                        }
                    }
                }
            }
            return crossStreet;
        }

        /// <summary>
        /// Drops entries with equal CollationKey, ranks by confidence, and keeps at most
        /// maxResults. A maxResults of zero or less means no cap. For example, six unique results
        /// with maxResults 4 return the four most confident, with ties keeping their incoming
        /// order.
        /// </summary>
        GeocodeAddress[] TruncateResults(GeocodeAddress[] results, int maxResults)
        {
            // Remove duplicate results
            results = ArrayUtils.RemoveDuplicates(
                results,
                x => x.CollationKey);

            // Assign the ResultIndex to perserve the original ordering for stable sort
            for (int i = 0; i < results.Length; i++)
            {
                // Array.Sort is not stable, so the original position is stored and used as the
                // final tie-break.
                results[i].ResultIndex = i;
            }

            // Sort results by confidence (descending) then result index (ascending)
            // Sorting by ResultIndex ensures no randomness in the tie-breaking.
            Array.Sort(results, (a, b) =>
            {
                int confidenceCompare = b.Confidence.CompareTo(a.Confidence);
                if (confidenceCompare != 0)
                {
                    return confidenceCompare;
                }
                return a.ResultIndex.CompareTo(b.ResultIndex);
            });

            // Return only the subset which we requested.
            if (maxResults > 0 && results.Length > maxResults)
            {
                // Array.Copy takes the leading maxResults entries, which after the sort are the
                // highest ranked.
                GeocodeAddress[] newResults = new GeocodeAddress[maxResults];
                Array.Copy(results, newResults, maxResults);
                return newResults;
            }

            return results;
        }

        internal GeocodeAddress[] InstanceGeoCode(OneLineGeoCodeArgs args)
        {
            return InstanceGeoCode(args, null);
        }

        /// <summary>
        /// Without a caller token a fresh request context is started, so the cancellation checks
        /// further down always have a token to read.
        /// </summary>
        internal GeocodeAddress[] InstanceGeoCode(OneLineGeoCodeArgs args, RequestContext.Token cancelToken)
        {
            if (cancelToken == null)
            {
                var requestContext = new RequestContext();
                cancelToken = requestContext.StartRequest();
            }

            InternalCoder internalCoder = GetInternalCoder(GeoCoderIntDesktop.SearchDatabase, args, cancelToken);

            ExternalCoder externalCoder = (out GeocodeAddress[] addresses) => addresses = ExternalGeoCode(args, cancelToken);
            // The raw input is captured before the internal coder runs, so it keeps the untrimmed
            // text even though the coder later trims args.OneLineAddress in place.
            IAddressData rawAddress = new OneLineAddressData(args.OneLineAddress, args.Country);
            return PerformGeoCode(rawAddress, internalCoder, externalCoder, args, cancelToken);
        }

        /// <summary>
        /// Mile-marker text is tried first and returns its markers directly, with no parsing,
        /// ranking or cancellation check. Otherwise it picks a parser: the fixed country parser
        /// when no coder is installed, or the coder-based parser on the address with any trailing
        /// country removed. Any exception while building or running the query leaves the result as
        /// an empty array, including NoGeoCoderException for an unsupported country.
        /// </summary>
        internal GeocodeAddress[] GeocodeWithGivenCoder(string address, Country country, int maxResults, int[] searchArray, IGeoCoder coder, SearchFunc searcher, RequestContext.Token cancelToken)
        {
            double mileMarkerDistance = -1;

            address = GeocodeUtility.ExtractMileMarkerDistance(address, ref mileMarkerDistance);

            var resultsArray = new GeocodeAddress[0];

            // ExtractMileMarkerDistance leaves the value at -1 when the text has no mile marker,
            // so any other value selects the marker search.
            if (mileMarkerDistance != -1)
            {
                List<GeocodeUtility.MileMarkerInfo> markers = GeocodeUtility.SearchForMileMarkers(
                    Repository.CurrentThreadRepository,
                    country, address, mileMarkerDistance);
                return ExtractMileMarkerAddresses(markers, mileMarkerDistance);
            }

            if (!cancelToken.Cancelled)
            {
                try
                {
                    QueryProvider query;
                    if (coder == null)
                    {
                        query = GetCountrySpecificParser(address, searchArray, country);
                    }
                    else
                    {
                        address = StripTrailingCountryFromAddress(address, country);
                        query = GetHmmParser(address, coder, searchArray, country);
                    }

                    resultsArray = GeocodeUsingProvider(address, maxResults, query, searcher, cancelToken);
                }
                catch (Exception)
                {
                    //Address passed was rubbish
                }

            }

            return resultsArray;
        }

        /// <summary>
        /// Removes a trailing ", &lt;country&gt;" using the text from
        /// CountryToString.QuickToString. The leading group is greedy, so only the last comma
        /// before the name splits. If that call returned "USA", "1 Main St, Springfield, USA" would
        /// become "1 Main St, Springfield"; the match is case-sensitive and anything else is
        /// returned unchanged.
        /// </summary>
        internal static string StripTrailingCountryFromAddress(string address, Country country)
        {
            var removeCountry = new System.Text.RegularExpressions.Regex(@"(.*),\s*" + CountryToString.QuickToString(country) + "\\s*$");
            System.Text.RegularExpressions.Match match = removeCountry.Match(address);
            return match.Success ? match.Groups[1].Value.Trim() : address;
        }

        /// <summary>
        /// Each marker becomes one result, in the order the marker search returned them, with the
        /// requested distance attached.
        /// </summary>
        GeocodeAddress[] ExtractMileMarkerAddresses(List<GeocodeUtility.MileMarkerInfo> markers, double mileMarkerDistance)
        {
            var mileMarkerAddresses = new GeocodeAddress[markers.Count];
            for (int i = 0; i < markers.Count; i++)
            {
                mileMarkerAddresses[i] = new GeocodeMileMarkerAddress(markers[i], mileMarkerDistance);
            }

            return mileMarkerAddresses;
        }


        /// <summary>
        /// The desktop geocoder runs the query, and the result goes through TruncateResults for
        /// de-duplication, ranking and the result cap.
        /// </summary>
        internal GeocodeAddress[] GeocodeUsingProvider(string address, int maxResults, QueryProvider q, SearchFunc searcher, RequestContext.Token cancelToken)
        {
            //Get the address(es)... 

            GeocodeAddress[] addresses = TruncateResults(_geoCoderIntDesktop.GeoCode(q, searcher, cancelToken), maxResults);

            return addresses;
        }

        string FormatGeoCodeException(string address, Country country, int maxResults)
        {
            return FormatGeoCodeException(address, null, null, null, country, maxResults);
        }

        /// <summary>
        /// Builds the header of the wrapped exception message. Lines are left out only for null
        /// fields, so empty strings still show; the structured coder trims those fields to non-null
        /// before calling this.
        /// </summary>
        string FormatGeoCodeException(string address, string city, string region, string postalCode, Country country, int maxResults)
        {
            string nl = Environment.NewLine;

            return
                "Exception occured while trying to obtain geocode for address with the following details:" + nl +
                "Address: " + address + nl +
                (city != null ? "City: " + city + nl : string.Empty) +
                (region != null ? "Region: " + region + nl : string.Empty) +
                (postalCode != null ? "Postal Code: " + postalCode + nl : string.Empty) +
                "Country: " + Enum.GetName(typeof(Country), country) + nl +
                "Max results requested: " + maxResults + nl +
                "Exception details follow: ";
        }

        /// <summary>
        /// Returns an empty array when no external geocoder is registered for the country, when it
        /// returns nothing, or when the request was cancelled while it ran.
        /// </summary>
        GeocodeAddress[] ExternalGeoCode(OneLineGeoCodeArgs args, RequestContext.Token cancelToken)
        {
            IExternalGeocoder externalGeocoder = _externalGeocoders.GetExternalGeocoderForCountry(args.Country);
            if (externalGeocoder != null)
            {
                GeocodeAddress[] geocodeAddresses = externalGeocoder.Geocode(args.OneLineAddress, args.Country);
                if (geocodeAddresses.Length > 0 && !cancelToken.Cancelled)
                {
                    return ExternalGeoCodeResults(geocodeAddresses, args);
                }
            }
            return new GeocodeAddress[0];
        }

        GeocodeAddress[] ExternalGeoCode(StructuredGeoCodeArgs args, RequestContext.Token cancelToken)
        {
            IExternalGeocoder externalGeocoder = _externalGeocoders.GetExternalGeocoderForCountry(args.Country);
            if (externalGeocoder != null)
            {
                GeocodeAddress[] geocodeAddresses = externalGeocoder.Geocode(args.Address, args.City, args.Region, args.PostalCode, args.Country);
                if (geocodeAddresses.Length > 0 && !cancelToken.Cancelled)
                {
                    return ExternalGeoCodeResults(geocodeAddresses, args);
                }
            }
            return new GeocodeAddress[0];
        }

        /// <summary>
        /// Caps external results at MaxResults, keeping the provider's own order; unlike internal
        /// results they are not de-duplicated or re-sorted. Seven results with MaxResults 5 keep
        /// the first five.
        /// </summary>
        GeocodeAddress[] ExternalGeoCodeResults(GeocodeAddress[] geocodeAddresses, GeoCodeArgs args)
        {
            int number = geocodeAddresses.Length;
            if (args.MaxResults > 0 && geocodeAddresses.Length > args.MaxResults)
            {
                number = args.MaxResults;
            }
            GeocodeAddress[] results = new GeocodeAddress[number];
            Array.Copy(geocodeAddresses, results, number);
            return results;
        }

        /// <summary>
        /// Returns null when the text is not a coordinate pair, which tells the caller to continue
        /// with normal geocoding. Otherwise it returns exactly one result at the typed point,
        /// filled from reverse geocoding when the point falls inside the data.
        /// </summary>
        internal GeocodeAddress[] CheckIfAddressIsALatLon(string address)
        {

            GeocodeAddress[] result = null;
            // Check to see is address is a lat lon
            string[] latLon;

            // In cultures whose decimal mark is a comma, "51,5 -0,12" must be split on spaces
            // only; elsewhere commas and spaces both split, so "51.5, -0.12" yields two tokens.
            if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
            {
                latLon = ParseAsInvariant(address, " ");
            }
            else
            {
                latLon = ParseAsInvariant(address, ", ");
            }

            double lat = 0;
            double lon = 0;

            //Check current culture, in case the localized latlon format just so happens to use ", " (eg, Australia)
            bool isLatLon = false;
            if (latLon.Length == 2)
            {
                isLatLon =
                    double.TryParse(latLon[0], NumberStyles.Float, CultureInfo.CurrentCulture, out lat) &&
                    double.TryParse(latLon[1], NumberStyles.Float, CultureInfo.CurrentCulture, out lon);
            }

            //Failing that, check invariant form
            if (latLon.Length == 1)
            {
                // A single token means the culture-based split did not separate the pair, as with
                // "51.5,-0.12" in a comma-decimal culture. It is split again on commas and spaces
                // and parsed with invariant rules.
                latLon = ParseAsInvariant(address, ", ");
                if (latLon.Length == 2)
                {
                    isLatLon =
                        double.TryParse(latLon[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat) &&
                        double.TryParse(latLon[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon);
                }
            }

            // Values outside the latitude and longitude ranges are not treated as coordinates, so
            // something like "200, 300" goes on to the address parser.
            if (isLatLon && lat >= -90 && lat <= 90 && lon >= -180 && lon <= 180)
            {
                Address addr = GBMarshalHelper.ReverseGeocode(lat, lon);
                result = new GeocodeAddress[1];
                // A point with no reverse-geocoded address still yields a result, with empty text
                // fields, number -1 and an unknown country, so the caller stops looking.
                if (addr == null)
                {
                    // Point outside data set
                    result[0] = new UnknownGeocodeAddress(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    result[0].Number = -1;
                    result[0].Location = new LatLon(lat, lon);
                    result[0].Country = Country.Unknown;
                }
                else
                {
                    result[0] = new UnknownGeocodeAddress(
	                    addr.Names.Length == 0 ? string.Empty : addr.Names[0],
	                    ArrayUtils.FirstOrNull(addr.SubRegions) ?? string.Empty,
	                    addr.City,
	                    addr.Region,
	                    addr.PostalCode);
                    result[0].Number = addr.Number;
                    result[0].Location = new LatLon(lat, lon);
                    result[0].Country = addr.Country;
                }
            }
            return result;
        }

        /// <summary>
        /// Splits at any single character of the separator string and drops empty pieces, so ", "
        /// splits at commas and at spaces independently.
        /// </summary>
        static string[] ParseAsInvariant(string address, string separator)
        {
            return address.Split(separator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Obtain the files to search in, in order to store an address for the country specified.
        /// </summary>
        /// <param name="cntry"> The country to store the address for.</param>
        /// <param name="searchArray">An int array of file numbers terminated by -1</param>
        /// <param name="coder">An IGeoCoder that can parse an address</param>
        void ObtainCoder(Country cntry, out int[] searchArray, out IGeoCoder coder)
        {
            ObtainCoder(cntry, string.Empty, out searchArray, out coder);
        }

        /// <summary>
        /// Obtain the files to search in, in order to store an address for the country specified.
        /// </summary>
        /// <param name="cntry"> The country to store the address for.</param>
        /// <param name="region"> The region</param>
        /// <param name="searchArray">An int array of file numbers terminated by -1</param>
        /// <param name="coder">An IGeoCoder that can parse an address</param>
        void ObtainCoder(Country cntry, string region, out int[] searchArray, out IGeoCoder coder)
        {
            // The files come from GetSearchFiles, which throws when the country has no usable
            // data. The coder can be null, in which case callers fall back to the fixed country
            // parser.
            searchArray = GetSearchFiles(cntry, region);
            coder = ((LocalRepository)Repository.CurrentThreadRepository).FindGeoCoder(cntry);
        }

        /// <summary>
        /// Finds the function that parses an address for the country.
        /// </summary>
        /// <param name="address"> The address to parse (should be the first parameter of the delegate)</param>
        /// <param name="files"> The files to look in (should be the second parameter of the delegate)</param>
        /// <param name="cntry">The country of the query (should be the fifth parameter of the delegate)</param>
        /// <returns>A function that queries the database (executor of ParseTheAddress</returns>
        QueryProvider GetCountrySpecificParser(string address, int[] files, Country cntry)
        {
            // anonymous delegate for parsing
            QueryProvider query = null;
            // Only the USA has a fixed parser; any other country throws. The delegate is only
            // built here, and the parsing itself runs when the geocoder invokes the query.
            switch (cntry)
            {
                case Country.USA:
                    query = delegate(out gb_geocode_addr[] addrs, out StreetAddressMatch[] sams, out IGeoCoder coder, out int[] searchArray, out Country country)
                    {
                        coder = null;
                        country = cntry;
                        searchArray = files;
                        addrs = _geoCoderIntDesktop.Prepare(address, out sams, cntry, false, files);
                        for (int i = 0; i < addrs.Length; i++)
                        {
                            // Each parsed record is set to file -1 before the postcode and state
                            // fixes; the meaning of -1 is left to the native search.
                            addrs[i].file_no = -1;
                        }
                        AddPostcodeIntoSearch(sams, addrs);
                        FixStateNames(searchArray, addrs, sams);
                    };
                    break;

                default:
                    throw new NoGeoCoderException(string.Format("Cannot geocode an address with country {0} - no address parser", cntry));
            }

            return query;
        }

        /// <summary>
        /// Finds the function that parses an address for the country using the specified GeoCoder.
        /// </summary>
        /// <param name="address">The address to parse (should be the first parameter of the delegate)</param>
        /// <param name="gc">GeoCoder that has RefreshGeoCoder called on it.</param>
        /// <param name="files">The .geo files to look in.</param>
        /// <param name="cntry">The country of the query (should be the fifth parameter of the delegate)</param>
        /// <returns>A function that queries the database (executor of ParseTheAddress)</returns>
        QueryProvider GetHmmParser(string address, IGeoCoder gc, int[] files, Country cntry)
        {
            // The returned delegate parses lazily and reports the given coder, files and country
            // through its out parameters. Postcode and state fixes run on the parsed arrays
            // afterwards, in the same order as the fixed-country parser.
            return delegate(out gb_geocode_addr[] addrs, out StreetAddressMatch[] sam, out IGeoCoder coder, out int[] searchArray, out Country country)
            {
                coder = gc;
                searchArray = files;
                country = cntry;
                addrs = null;
                sam = null;
                ParseTheAddress(address, cntry, gc, ref addrs, ref sam);
                AddPostcodeIntoSearch(sam, addrs);
                FixStateNames(searchArray, addrs, sam);
            };
        }

        /// <summary>
        /// Counts words split on commas, spaces, periods and apostrophes, so "12 O'Brien St."
        /// counts as four. Above MaxWordsInQuery both arrays become empty and the parser is not
        /// called.
        /// </summary>
        internal static void SafeParse(IGeoCoder geocoder, string address, ref gb_geocode_addr[] search, ref StreetAddressMatch[] searchMatch)
        {
            int numWords = address.Split(new[] { ',', ' ', '.', '\'' }, StringSplitOptions.RemoveEmptyEntries).Length;
            if (numWords > MaxWordsInQuery)
            {
                search = new gb_geocode_addr[0];
                searchMatch = new StreetAddressMatch[0];
            }
            else
            {
                geocoder.Parse(address, ref search, ref searchMatch);

                // Null match entries are replaced with empty ones, because later steps read and
                // write match fields by index in step with the search records.
                for (int i = 0; i < searchMatch.Length; i++)
                {
                    if (searchMatch[i] == null)
                    {
                        searchMatch[i] = new StreetAddressMatch();
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: the whole text is parsed first, cross-street input then replaces
        /// those arrays when a splitter is found, and city-or-state expansion last adds
        /// alternatives to whatever the earlier steps left.
        /// </summary>
        void ParseTheAddress(string address, Country cntry, IGeoCoder coder, ref gb_geocode_addr[] addrs, ref StreetAddressMatch[] matches)
        {
            SafeParse(coder, address, ref addrs, ref matches);

            HandleCrossStreetInput(address, cntry, coder, ref addrs, ref matches);

            HandleCityState(address, ref addrs, ref matches);
        }
        
        void HandleCrossStreetInput(string address, Country cntry, IGeoCoder coder, ref gb_geocode_addr[] addrs, ref StreetAddressMatch[] matches)
        {
            // Splits at the first separator only, giving at most two parts, so "A & B & C" becomes
            // "A" and "B & C". With no separator there is one part, and the arrays are left
            // untouched.
            var normalized = StringUtil.Normalize(address).Split(crossSplitters, 2, StringSplitOptions.RemoveEmptyEntries);
            if (normalized.Length == 2)
            {
                var updatedMatches = new List<StreetAddressMatch>();
                var updatedAddresses = new List<gb_geocode_addr>();

                string stringMainSt = normalized[0];

                // We've got two streets
                // Assume that the first street is correct.
                // parse the second one. The one closest to the first one is our cross street.
                address = normalized[1];

                // The second street is parsed and overwrites the caller's arrays, while the first
                // street is split into matches separately to serve as the cross street.
                SafeParse(coder, address, ref addrs, ref matches);

                StreetParseResult mainSt = _geoCoderIntDesktop.SplitStreetName(stringMainSt, true, false, cntry);

                for (int i = 0; i < matches.Length; i++)
                {
                    // When the parser put the second street's text into the city field, it is
                    // moved into the name on both the match and the native record, so the search
                    // treats it as a street.
                    if (string.IsNullOrEmpty(matches[i].name) && !string.IsNullOrEmpty(matches[i].city))
                    {
                        matches[i].name = matches[i].city;
                        addrs[i].street = StringUtil.StringToHGlobalUTF8(
                            StringUtil.GBStringToString(addrs[i].city));
                    }
                    updatedMatches.Add(matches[i]);
                    updatedAddresses.Add(addrs[i]);
                    if (!string.IsNullOrEmpty(matches[i].name))
                    {
                        // Only named matches get the first street as cross street, and
                        // AddBackupCrossMatches may append further alternative matches and records
                        // to the lists being rebuilt.
                        matches[i].cross_street = mainSt.StreetAddressMatches;
                        _geoCoderIntDesktop.AddBackupCrossMatches(matches[i], cntry, updatedMatches, updatedAddresses);
                    }
                }
                // Both arrays are rebuilt from lists that were filled together, so they stay
                // parallel by index.
                matches = updatedMatches.ToArray();
                addrs = updatedAddresses.ToArray();
            }
        }

        /// <summary>
        /// Normalizes the state on each record that has one, choosing full or short form by the
        /// structure of the first search file. GetSearchFiles throws rather than return no real
        /// file, so searchArray[0] is a real file there. The matches array must be at least as long
        /// as addrs.
        /// </summary>
        internal void FixStateNames(int[] searchArray, gb_geocode_addr[] addrs, StreetAddressMatch[] matches)
        {
            CountryFileStructure structure = GeoCoderInterop.GeoBaseGetFileType(searchArray[0]);

            for (int i = 0; i < addrs.Length; i++)
            {
                if (addrs[i].state != IntPtr.Zero)
                {
                    if (matches[i].region == null)
                    {
                        matches[i].region = string.Empty;
                    }
                    string shortname = matches[i].region;
                    try
                    {
                        // Shortening failures are swallowed, so the state keeps the text the
                        // parser gave.
                        shortname = GeoCoderInt.ShortenState(matches[i].region, (Country)addrs[i].country);
                    }
                    catch
                    {
                        //lets not throw from here...
                    }

                    // The short state pointer is only set when shortening yields exactly two
                    // characters.
                    if (shortname.Length == 2)
                    {
                        addrs[i].state_short = GBMarshal.StringToHGlobalAnsi(shortname);
                    }

                    // Files that store full state names or region counts get the lengthened name,
                    // for example the full name when the match had a two-letter code; otherwise
                    // the short form replaces it. Either way the match's region is kept equal to
                    // the native string.
                    if ((structure & CountryFileStructure.FullStateNames) != 0
                        ||
                        (structure & CountryFileStructure.HasRegionCount) != 0)
                    {
                        string fullname = matches[i].region;
                        try
                        {
                            fullname = GeoCoderInt.LengthenState(matches[i].region, (Country)addrs[i].country);
                        }
                        catch
                        {
                            //lets not throw from here...
                        }

                        GBMarshal.FreeHGlobal(addrs[i].state);
                        addrs[i].state = GBMarshal.StringToHGlobalAnsi(fullname);
                        matches[i].region = fullname;
                    }
                    else
                    {
                        // On this path the earlier state pointer is freed before it is
                        // overwritten, as on the full-name path.
                        GBMarshal.FreeHGlobal(addrs[i].state);
                        addrs[i].state = GBMarshal.StringToHGlobalAnsi(shortname);
                        matches[i].region = shortname;
                    }
                }
            }
        }

        /// <summary>
        /// Copies each parsed postcode, upper-cased, into its record only when that record has no
        /// postcode yet; the loop stops at the shorter of the two arrays.
        /// </summary>
        void AddPostcodeIntoSearch(StreetAddressMatch[] matches, gb_geocode_addr[] searches)
        {
            for (int i = 0; i < searches.Length && i < matches.Length; i++)
            {
                if (matches[i].postcode != null && matches[i].postcode != string.Empty && searches[i].post_code == IntPtr.Zero)
                {
                    searches[i].post_code = GBMarshal.StringToHGlobalAnsi(matches[i].postcode.ToUpper());
                }
            }
        }

        /// <summary>
        /// When the parser put the whole input into the city with no region, an extra alternative
        /// is added that reads the same text as a region. For example, "Ohio," trims to "Ohio"; if
        /// the city matched "Ohio", a second match with region "Ohio" and an empty city is appended
        /// right after the original.
        /// </summary>
        void HandleCityState(string address, ref gb_geocode_addr[] addrs, ref StreetAddressMatch[] matches)
        {
            var updatedMatches = new List<StreetAddressMatch>();
            var updatedAddresses = new List<gb_geocode_addr>();

            bool anotherMatch = false;

            for (int i = 0; i < matches.Length; i++)
            {
                StreetAddressMatch match = matches[i];
                gb_geocode_addr addr = addrs[i];

                updatedMatches.Add(match);
                updatedAddresses.Add(addr);

                if (string.IsNullOrEmpty(match.region) && !string.IsNullOrEmpty(match.city))
                {
                    // The comparison uses the full original input, trimmed of commas and spaces
                    // and with accented characters replaced, so the extra region alternative is
                    // only added when the input was just that one name.
                    string city = address.TrimEnd(',', ' ').TrimStart(',', ' ');

                    StringUtil.ReplaceAccentedChars(ref city);
                    // Here we try and make an absolute best guess
                    // as we only really know that one of the values
                    // is a city/region/country
                    if (match.city == city)
                    {
                        // Set them as the region.
                        var stateMatch = new StreetAddressMatch(match);
                        // The clone keeps the rest of the match; its native record carries only
                        // state, country and file number, with every other field left at its
                        // default.
                        stateMatch.region = match.city;
                        stateMatch.city = string.Empty;

                        // Created a cloned address as well
                        var addressClone = new gb_geocode_addr
                                               {
                                                   state = StringUtil.StringToHGlobalUTF8(match.city),
                                                   country = addr.country,
                                                   state_short = IntPtr.Zero,
                                                   file_no = addr.file_no
                                               };
                        updatedMatches.Add(stateMatch);
                        updatedAddresses.Add(addressClone);
                        anotherMatch = true;
                    }
                }
            }

            // The caller's arrays are only replaced when an alternative was added.
            if (anotherMatch)
            {
                matches = updatedMatches.ToArray();
                addrs = updatedAddresses.ToArray();
            }
        }

        internal GeocodeAddress[] InstanceGeoCode(StructuredGeoCodeArgs args)
        {
            return InstanceGeoCode(args, null);
        }

        internal GeocodeAddress[] InstanceGeoCode(StructuredGeoCodeArgs args, RequestContext.Token cancelToken)
        {
            // Unlike the one-line path, which checks the licence inside its coder, this path
            // checks before the cancellation token is created.
            GeoBaseLicense.CheckCanGeoCode();

            if (cancelToken == null)
            {
                var requestContext = new RequestContext();
                cancelToken = requestContext.StartRequest();
            }

            InternalCoder internalCoder = GetInternalCoder(args, cancelToken);
            ExternalCoder externalCoder = (out GeocodeAddress[] addresses) => addresses = ExternalGeoCode(args, cancelToken);
            // The raw input keeps the caller's untrimmed fields, because the internal coder trims
            // args only later when it runs.
            IAddressData rawAddress = new StreetAddressData(args.Address, args.City, args.PostalCode, args.Region, args.Country);
            return PerformGeoCode(rawAddress, internalCoder, externalCoder, args, cancelToken);
        }

        internal int[] GetSearchFiles(Country country)
        {
            return GetSearchFiles(country, string.Empty);
        }

        /// <summary>
        /// Builds the list of files to search, ended by -1. Files that support forward geocoding
        /// are kept; with a region given, a file qualifies when it lists no regions, or lists the
        /// region or its lengthened form. If no file qualifies, all the other geocoding files are
        /// used instead. For example, files A with [X] and B with [Y] give A then -1 for region X,
        /// and A, B then -1 for region Z.
        /// </summary>
        internal int[] GetSearchFiles(Country country, string region)
        {
            Repository repository = Repository.CurrentThreadRepository;
            if (!repository.HasCountry(country))
            {
                throw new CountryUnavailableException(string.Format("Data is not installed for {0}", country));
            }

            var candidates = new List<int>();
            var secondaries = new List<int>();
            List<SimpleRepository> repos = ((LocalRepository)repository).GetRepositoriesForCountry(country);
            foreach (SimpleRepository r in repos)
            {
                if (r.Supports(FeatureSupport.SupportForwardGeocoding))
                {
                    // An empty region accepts every geocoding file without reading its region
                    // list.
                    if (region == string.Empty)
                    {
                        candidates.Add((int)r.Id);
                        continue;
                    }

                    List<string> regions = r.GetCountryRegions(country);
                    // A file that lists no regions counts for any region.
                    if ((regions.Count == 0)
                        || regions.Contains(region)
                        || regions.Contains(GeoCoderInt.LengthenState(region, country)))
                    {
                        candidates.Add((int)r.Id);
                    }
                    else
                    {
                        secondaries.Add((int)r.Id);
                    }
                }
            }

            // A region matching no file widens the search rather than failing.
            if ((candidates.Count == 0) && (secondaries.Count > 0))
            {
                candidates = secondaries;
            }

            if (candidates.Count == 0)
            {
                throw new CountryUnavailableException(
                    string.Format("None of the installed datasets support geocoding for {0}", country));
            }

            // The -1 ends the list; the files are listed first and the -1 last.
            candidates.Add(-1);
            int[] searchArray = candidates.ToArray();

            return searchArray;
        }

        /// <summary>
        /// The public static entry points pass a null token, so the instance methods each create
        /// their own request context.
        /// </summary>
        public static GeocodeAddress[] GeoCode(OneLineGeoCodeArgs args)
        {
            return GeoCode(args, null);
        }

        internal static GeocodeAddress[] GeoCode(OneLineGeoCodeArgs args, RequestContext.Token cancelToken)
        {
            return Instance.InstanceGeoCode(args, cancelToken);
        }

        public static GeocodeAddress[] GeoCode(StructuredGeoCodeArgs args)
        {
            return GeoCode(args, null);
        }

        internal static GeocodeAddress[] GeoCode(StructuredGeoCodeArgs args, RequestContext.Token cancelToken)
        {
            return Instance.InstanceGeoCode(args, cancelToken);
        }

        public static GeocodeAddress[] GeoCode(ExtendedStructuredGeoCodeArgs args)
        {
            return GeoCode(args, null);
        }

        internal static GeocodeAddress[] GeoCode(ExtendedStructuredGeoCodeArgs args, RequestContext.Token cancelToken)
        {
            // Extended requests start with no cross street.
            return Instance.InstanceGeoCode(args, null, cancelToken);
        }

        /// <summary>
        /// Builds extended structured arguments from the separate fields and geocodes them with no
        /// cross street and no external fallback.
        /// </summary>
        internal GeocodeAddress[] InstanceGeoCode(int number, string prefix, string bf_type, string name, string af_type, string suffix, string city, string region, string postalCode, Country country)
        {
            return Instance.InstanceGeoCode(new ExtendedStructuredGeoCodeArgs
            {
                Number = number,
                Prefix = prefix,
                StreetTypeBefore = bf_type,
                Name = name,
                StreetTypeAfter = af_type,
                Suffix = suffix,
                City = city,
                Region = region,
                PostalCode = postalCode,
                Country = country,
            }, null);
        }

        internal GeocodeAddress[] InstanceGeoCode(ExtendedStructuredGeoCodeArgs args, StreetAddressMatch[] cross_street)
        {
            return InstanceGeoCode(args, cross_street, null);
        }

        /// <summary>
        /// Builds a single match straight from the given fields, skipping the text parser, and runs
        /// it through the native search. No external coder is passed, so this path never falls back
        /// to an external geocoder.
        /// </summary>
        internal GeocodeAddress[] InstanceGeoCode(ExtendedStructuredGeoCodeArgs args, StreetAddressMatch[] cross_street, RequestContext.Token cancelToken)
        {
            GeoBaseLicense.CheckCanGeoCode();

            if (cancelToken == null)
            {
                var requestContext = new RequestContext();
                cancelToken = requestContext.StartRequest();
            }

            var q = new QueryProvider(
                 delegate(out gb_geocode_addr[] addrs,
                          out StreetAddressMatch[] sam,
                          out IGeoCoder coder,
                          out int[] searchArray,
                          out Country cntry)
                 {
                     cntry = args.Country;
                     coder = null;
                     // The file lookup runs inside the query, so a country without data throws
                     // when the geocoder invokes the query, and that exception reaches
                     // PerformGeoCode through the internal coder.
                     searchArray = GetSearchFiles(args.Country);

                     sam = null;
                     var repo = (LocalRepository)Repository.CurrentThreadRepository;
                     coder = repo.FindGeoCoder(args.Country);
                     sam = new StreetAddressMatch[1];
                     sam[0] = new StreetAddressMatch();
                     sam[0].number = args.Number;
                     // Null fields become empty strings before normalization, so every match field
                     // is non-null.
                     sam[0].prefix = StringUtil.Normalize(args.Prefix ?? string.Empty);
                     sam[0].bf_type = StringUtil.Normalize(args.StreetTypeBefore ?? string.Empty);
                     sam[0].name = StringUtil.Normalize(args.Name ?? string.Empty);
                     sam[0].af_type = StringUtil.Normalize(args.StreetTypeAfter ?? string.Empty);
                     sam[0].suffix = StringUtil.Normalize(args.Suffix ?? string.Empty);
                     sam[0].cross_street = cross_street;
                     sam[0].city = StringUtil.Normalize(args.City ?? string.Empty);
                     sam[0].region = StringUtil.Normalize(args.Region ?? string.Empty);
                     sam[0].postcode = StringUtil.Normalize(args.PostalCode ?? string.Empty);
                     addrs = new[] { _geoCoderIntDesktop.SamToGeocode(sam[0]) };
                     for (int i = 0; i < addrs.Length; i++)
                     {
                         // The native record's country is set from the arguments, so FixStateNames
                         // shortens or lengthens the state for that country.
                         addrs[i].country = (int)args.Country;
                     }
                     FixStateNames(searchArray, addrs, sam);
                 });

            InternalCoder internalCoder = delegate(out GeocodeAddress[] addresses, out string failedMessage)
                                              {
                                                  // Results are truncated with the request's
                                                  // MaxResults, and the failure message lists every
                                                  // input field when nothing came back.
                                                  addresses = TruncateResults(_geoCoderIntDesktop.GeoCode(q, cancelToken), args.MaxResults);
                                                  failedMessage = GetFailedMessage(addresses, args.Country, args.Number.ToString(), args.Prefix, args.StreetTypeBefore, args.Name, args.StreetTypeAfter, args.Suffix, args.City, args.Region, args.PostalCode);
                                              };

            // The raw street text joins all six parts with commas, so missing parts leave empty
            // slots: number 10 with only the name Main gives "10, , , Main, , ".
            string address = string.Format("{0}, {1}, {2}, {3}, {4}, {5}", args.Number, args.Prefix, args.StreetTypeBefore, args.Name, args.StreetTypeAfter, args.Suffix);
            IAddressData rawAddress = new StreetAddressData(address, args.City, args.PostalCode, args.Region, args.Country);
            return PerformGeoCode(rawAddress, internalCoder, null, args, cancelToken);
        }

        /// <summary>
        /// The returned coder runs on each call: a coordinate check, then trimming and the length
        /// limit, then file and parser selection, and finally parsing and searching unless the
        /// request was cancelled.
        /// </summary>
        InternalCoder GetInternalCoder(SearchFunc searcher, OneLineGeoCodeArgs args, RequestContext.Token cancelToken)
        {
            InternalCoder internalCoder = delegate(out GeocodeAddress[] addresses, out string failedMessage)
            {
                GeoBaseLicense.CheckCanGeoCode();

                failedMessage = string.Empty;
                // A coordinate pair returns at once, before the input is trimmed or checked for
                // length.
                addresses = CheckIfAddressIsALatLon(args.OneLineAddress);
                if (addresses != null)
                {
                    return;
                }

                // The trimmed value is written back into args, so later steps and the failure
                // message see the trimmed text.
                args.OneLineAddress = args.OneLineAddress == null ? string.Empty : args.OneLineAddress.Trim();

                if (args.OneLineAddress.Length > MaxAddressLength)
                {
                    throw new AddressIsTooLongException();
                }


                int[] searchArray;
                IGeoCoder coder;
                ObtainCoder(args.Country, out searchArray, out coder);

                // Cancellation is checked after the search files are chosen, so a missing country
                // still throws even for a cancelled request.
                if (!cancelToken.Cancelled)
                {
                    addresses = GeocodeWithGivenCoder(args.OneLineAddress, args.Country, args.MaxResults, searchArray, coder, searcher, cancelToken);
                    failedMessage = GetFailedMessage(addresses, args.Country, args.OneLineAddress);
                }
                else
                {
                    addresses = new GeocodeAddress[0];
                }
            };

            return internalCoder;
        }

        /// <summary>
        /// Like the one-line coder, but it restricts the search files by region, splits the street
        /// itself, and attaches the trimmed city, region and postcode to every match. Failures
        /// inside the main block are wrapped in a plain Exception whose message lists the input
        /// fields.
        /// </summary>
        internal InternalCoder GetInternalCoder(StructuredGeoCodeArgs args, RequestContext.Token cancelToken)
        {
            InternalCoder internalCoder = delegate(out GeocodeAddress[] geocodeAddresses, out string failedMessage)
                                    {
                                        geocodeAddresses = null;
                                        failedMessage = string.Empty;
                                        geocodeAddresses = CheckIfAddressIsALatLon(args.Address);
                                        if (geocodeAddresses != null)
                                        {
                                            return;
                                        }

                                        // All four fields are trimmed and written back into args,
                                        // so the normalized values used below are never null.
                                        args.Address = args.Address == null ? string.Empty : args.Address.Trim();
                                        args.City = args.City == null ? string.Empty : args.City.Trim();
                                        args.Region = args.Region == null ? string.Empty : args.Region.Trim();
                                        args.PostalCode = args.PostalCode == null ? string.Empty : args.PostalCode.Trim();

                                        if (args.Address.Length > MaxAddressLength)
                                        {
                                            throw new AddressIsTooLongException();
                                        }

                                        // AddressIsTooLongException is thrown before this block,
                                        // so it reaches the caller unwrapped, while any other
                                        // failure below, including missing data, gets wrapped.
                                        try
                                        {
                                            var streetAddressMatches = new StreetAddressMatch[0];
                                            int[] searchArray;
                                            IGeoCoder gc;

                                            ObtainCoder(args.Country, args.Region, out searchArray, out gc);

                                            if (gc != null)
                                            {
                                                var crossAddrs = new gb_geocode_addr[0];
                                                // Starts from empty arrays, so only input with a
                                                // cross-street separator fills them; the native
                                                // records produced here are not used.
                                                HandleCrossStreetInput(args.Address, args.Country, gc, ref crossAddrs, ref streetAddressMatches);
                                            }

                                            // Without a cross-street split the street text is
                                            // broken into matches directly, so there is always at
                                            // least an attempt at a street match.
                                            if (streetAddressMatches.Length == 0)
                                            {
                                                StreetParseResult result = _geoCoderIntDesktop.SplitStreetName(StringUtil.Normalize(args.Address), false, true, args.Country);
                                                streetAddressMatches = result.StreetAddressMatches;
                                            }

                                            QueryProvider q = delegate(out gb_geocode_addr[] addrs, out StreetAddressMatch[] sams, out IGeoCoder coder, out int[] files, out Country aCountry)
                                            {
                                                StreetAddressMatch[] matches = streetAddressMatches;

                                                // The city, region and postcode are written onto
                                                // each match and the same objects are returned, so
                                                // every alternative street reading carries the same
                                                // locality.
                                                sams = Array.ConvertAll(
                                                    matches,
                                                    x =>
                                                        {
                                                            x.city = StringUtil.Normalize(args.City);
                                                            x.region = StringUtil.Normalize(args.Region);
                                                            x.postcode = StringUtil.Normalize(args.PostalCode);
                                                            return x;
                                                        });

                                                addrs = Array.ConvertAll(
                                                    sams,
                                                    x => GeoCoderIntDesktop.SamToGeocode(x));

                                                FixStateNames(searchArray, addrs, sams);
                                                coder = gc;
                                                files = searchArray;
                                                aCountry = args.Country;
                                            };

                                            geocodeAddresses = GeocodeUsingProvider("<set by the query>", args.MaxResults, q, GeoCoderIntDesktop.SearchDatabase, cancelToken);

                                            failedMessage = GetFailedMessage(geocodeAddresses, args.Country, args.Address, args.City, args.Region, args.PostalCode);
                                        }
                                        catch (Exception ex)
                                        {
                                            // The original exception is kept as the inner
                                            // exception, and the message lists the trimmed inputs.
                                            string fe = FormatGeoCodeException(args.Address, args.City, args.Region, args.PostalCode, args.Country, args.MaxResults);
                                            throw new Exception(fe, ex);
                                        }
                                    };
            return internalCoder;
        }

        /// <summary>
        /// Returns an empty string when there are results. Otherwise each input is written in angle
        /// brackets followed by the country name; a null input gives "&lt;&gt;".
        /// </summary>
        string GetFailedMessage(GeocodeAddress[] addresses, Country country, params string[] args)
        {
            if (ArrayUtils.IsNullOrEmpty(addresses))
            {
                var message = new StringBuilder();
                message.Append("Failed Geocode: ");
                foreach (string param in args)
                {
                    message.AppendFormat("<{0}> ", param);
                }
                message.Append(CountryToString.ToString(country));
                return message.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Runs the internal coder if it is enabled and the request is not cancelled, and the
        /// external coder only when the internal one produced nothing. An internal exception is
        /// logged and rethrown only when neither coder produced any result. Every returned result
        /// gets the raw input attached.
        /// </summary>
        GeocodeAddress[] PerformGeoCode(IAddressData rawAddress, InternalCoder internalCoder, ExternalCoder externalCoder, GeoCodeArgs args, RequestContext.Token cancelToken)
        {
            GeocodeAddress[] geocodeAddresses = new GeocodeAddress[0];
            string failedMessage = string.Empty;
            Exception internalException = null;

            if (cancelToken == null || !cancelToken.Cancelled)
            {
                if (args.UseInternalGeocoder)
                {
                    try
                    {
                        // Exceptions are caught so the external fallback still gets its turn when
                        // the internal coder fails.
                        internalCoder(out geocodeAddresses, out failedMessage);
                    }
                    catch (Exception e)
                    {
                        internalException = e;
                        Log.LogException(e);
                    }
                }
            }

            if ((cancelToken == null || !cancelToken.Cancelled))
            {
                // A null externalCoder, as on the extended structured path, or a cancellation
                // after the internal step, leaves the internal results as they are.
                if (ArrayUtils.IsNullOrEmpty(geocodeAddresses) && externalCoder != null && args.UseExternalGeocoder)
                {
                    externalCoder(out geocodeAddresses);
                }
            }

            // An internal failure is hidden when the external coder returned results, and raised
            // when there is nothing to return.
            if (internalException != null && ArrayUtils.IsNullOrEmpty(geocodeAddresses))
            {
                throw internalException;
            }

            //Positions are nullable, but store away the entered values just in case the Find location delegate got
            //a broader context
            foreach (var address in geocodeAddresses)
            {
                // Each result keeps the caller's raw input, which may differ from the trimmed
                // values the coders used.
                address.RawAddress = rawAddress;
            }

            return geocodeAddresses;
        }
    }
}
