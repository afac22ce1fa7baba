// Part of the fleet server stand-in (see FleetServer.GeoStream.cs): the GeoStream methods whose
// answers are GeoBase's own objects, computed in this process over the data set's street table (a
// SimpleRepository over data/geostream/<name>, on the libgeobase stand-in): DataQuery.ashx (the
// streets in a box or at points, a street's links, the speed limit at a point), Geocoder.ashx's
// forward geocode, autocompletegeocoder.ashx's suggestions and Route.ashx's directions. The server
// calls GeoBase's public entry points. The street queries, the forward geocode and the directions
// begin with GeoBase's licence checks (data queries, geocoding, routing), which nothing grants, so
// they are refused: the InvalidLicenseException goes back as the call's errorInfo, which
// RemoteDataQuery, RemoteGeoCoder and RemoteRoute (JSONCall) raise as a GeoStreamRPCException.
// Anyone with a driver's token could otherwise have GeoBase's licensed work from this server.
// The speed limit and the suggestions, which GeoBase does not check, are answered. Only the tests
// hand the server the work behind the checks (Work). The arguments are read and the answers
// written with GeoBase's JSON formatter, so they are the objects the clients rebuild; an answer is
// a formatter document ({"_define", "_root"}) that JoinDocuments merges into the response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;

// The tests hand the server the work behind GeoBase's licence checks (Work).
[assembly: InternalsVisibleTo("Zennetia.Tests")]

namespace Zennetia.FleetServer
{
    public partial class FleetServer
    {
        static readonly Dictionary<string, SimpleRepository> Repositories = new Dictionary<string, SimpleRepository>();

        /// <summary>GeoBase's work behind the answers it computes: its public entry points, whose
        /// licence checks refuse. Only a test sets the work behind the checks.</summary>
        internal GeoBaseWork Work { get; set; } = new GeoBaseWork();

        /// <summary>The answer of a method GeoBase computes; false when the method is not one of them.</summary>
        bool TryGeoBase(string target, string method, JArray args, string dataSet, out JToken answer)
        {
            Func<object> work;
            switch (target + "/" + method)
            {
                case "dataquery/QueryStreets":
                    var type = Arg<StreetType>(args[1]);
                    var where = FromWire(args[0]);
                    work = () => where is BoundingBox box ? Work.QueryStreets(box, type) : Work.QueryStreets((LatLon[])where, type);
                    break;
                case "dataquery/QueryStreetLinks":
                    var points = (LatLon[])FromWire(args[0]);
                    work = () => Work.QueryStreetLinks(points);
                    break;
                case "dataquery/QuerySpeedLimit":
                    var location = (LatLon)FromWire(args[0]);
                    var spec = (VehicleSpec)FromWire(args[2]);
                    var time = DateTime.Parse((string)args[3], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
                    work = () => DataQuery.QuerySpeedLimit(location, (double)args[1], spec, time);
                    break;
                case "geocoder/GeoCode" when args.Count == 1:
                    var geoCodeArgs = (GeoCodeArgs)FromWire(args[0]);
                    work = () => Work.GeoCode(geoCodeArgs);
                    break;
                case "autocompletegeocoder/Geocode" when args.Count == 1:
                    var search = (AutocompleteGeocoderBaseArgs)FromWire(args[0]);
                    work = () => AutocompleteGeocoder.Geocode(search);
                    break;
                case "route/GetDirectionsStateless":
                    RouteStop Stop(JToken stop) => stop == null || stop.Type == JTokenType.Null ? null : (RouteStop)FromWire(stop);
                    var start = Stop(args[0]["Start"]);
                    var stops = (args[0]["Stops"] as JArray ?? new JArray()).Select(Stop).ToArray();
                    var end = Stop(args[0]["End"]);
                    var units = args[1].Type == JTokenType.Null ? Settings.Units : Arg<UnitSystem>(args[1]);
                    var culture = args.Count > 2 ? (string)args[2] : null;
                    work = () => Work.GetDirections(start, stops, end, units, culture);
                    break;
                default:
                    answer = null;
                    return false;
            }
            var repository = Repository(dataSet);
            lock (repository)
                using (new WithRepository(repository))
                    answer = ToWire(work());
            return true;
        }

        SimpleRepository Repository(string dataSet)
        {
            DataSet(dataSet);
            var folder = Path.GetFullPath(Path.Combine(GeoStreamFolder, dataSet));
            lock (Repositories)
                return Repositories.TryGetValue(folder, out var repository) ? repository : Repositories[folder] = new SimpleRepository(folder);
        }

        static T Arg<T>(JToken token) where T : struct, Enum =>
            token.Type == JTokenType.Integer ? (T)Enum.ToObject(typeof(T), (long)token) : Enum.Parse<T>((string)token, true);

        static JToken ParseJson(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        static string WriteJson(JToken token)
        {
            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text) { FloatFormatHandling = FloatFormatHandling.Symbol })
                token.WriteTo(writer);
            return text.ToString();
        }

        /// <summary>A request's argument (its defines resolved) as the GeoBase object it was written from.</summary>
        static object FromWire(JToken token)
        {
            using (var formatter = new InternalJSONFormatter())
                return formatter.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(WriteJson(token))));
        }

        static JToken ToWire(object value)
        {
            var stream = new MemoryStream();
            using (var formatter = new InternalJSONFormatter())
                formatter.Serialize(stream, value, InternalJSONFormatter.JSONFormat.StandardJSON);
            return ParseJson(Encoding.UTF8.GetString(stream.ToArray()));
        }

        /// <summary>The response with the formatter documents of its answers joined into one, their
        /// defines numbered after each other (they may refer to each other in cycles, so they stay defines).</summary>
        static JToken JoinDocuments(JToken response)
        {
            var defines = new JObject();
            JToken Join(JToken t)
            {
                if (t is JObject document && document.Count == 2 && document["_define"] is JObject own && document.ContainsKey("_root"))
                {
                    var next = defines.Count;
                    var ids = own.Properties().ToDictionary(p => p.Name, p => (++next).ToString());
                    void Renumber(JToken u)
                    {
                        if (u is JObject o && o.Count == 1 && o["_r"] != null) o["_r"] = int.Parse(ids[(string)o["_r"]]);
                        else if (u is JContainer c) foreach (var child in c.Children()) Renumber(child is JProperty p ? p.Value : child);
                    }
                    var root = document["_root"];
                    Renumber(root);
                    foreach (var define in own.Properties().ToList())
                    {
                        Renumber(define.Value);
                        defines[ids[define.Name]] = define.Value;
                    }
                    return root;
                }
                if (t is JContainer container)
                    foreach (var child in container.Children().ToList())
                    {
                        var value = child is JProperty p ? p.Value : child;
                        var joined = Join(value);
                        if (!ReferenceEquals(joined, value)) value.Replace(joined);
                    }
                return t;
            }
            var body = Join(response);
            return defines.Count == 0 ? body : new JObject { ["_define"] = defines, ["_root"] = body };
        }

        /// <summary>The GeoBase calls behind the methods GeoBase computes, over the current
        /// thread's repository: its public entry points, each behind its licence check.</summary>
        internal class GeoBaseWork
        {
            public virtual Street[] QueryStreets(BoundingBox box, StreetType type) => DataQuery.QueryStreets(box, type);

            /// <summary>The streets with a point at one of the points.</summary>
            public virtual Street[] QueryStreets(LatLon[] points, StreetType type) =>
                DataQuery.QueryStreets(new BoundingBox(points), type).Where(street => street.Points.Intersect(points).Any()).ToArray();

            /// <summary>The links of the street that runs through these points (a street's Points, as a client holds them).</summary>
            public StreetLink[] QueryStreetLinks(LatLon[] points) =>
                QueryStreets(points, StreetType.ALL).FirstOrDefault(street => street.Points.SequenceEqual(points))?.Links ?? new StreetLink[0];

            /// <summary>A one-line or structured geocode.</summary>
            public virtual GeocodeAddress[] GeoCode(GeoCodeArgs args) =>
                args is StructuredGeoCodeArgs structured ? LocalGeoCoder.GeoCode(structured) : LocalGeoCoder.GeoCode((OneLineGeoCodeArgs)args);

            /// <summary>The directions of a route over the stops (each one checked by Route as it is added).</summary>
            public virtual Directions GetDirections(RouteStop start, RouteStop[] stops, RouteStop end, UnitSystem units, string culture)
            {
                var route = new Route();
                route.Start = start;
                route.AddStops(stops);
                route.End = end;
                return route.GetDirections(units, culture);
            }
        }
    }
}
