// Part of the fleet server stand-in (see FleetServer.GeoStream.cs): the GeoStream methods whose
// answers are GeoBase's own objects. GeoBase's local code computes them in this process over the
// data set's street table (a SimpleRepository over data/geostream/<name>, on the libgeobase
// stand-in): DataQuery.ashx (the streets in a box or at points, a street's links, the speed limit
// at a point), Geocoder.ashx's forward geocode, autocompletegeocoder.ashx's suggestions and
// Route.ashx's directions. The licence checks in front of that code refuse, and nothing here
// passes them: each call begins with the work that follows its check, as the tests do. The
// arguments are read and the answers written with GeoBase's JSON formatter, so they are the
// objects the clients rebuild; an answer is a formatter document ({"_define", "_root"}) that
// JoinDocuments merges into the response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;
using CancellationToken = Zennetia.GeoBase.Concurrency.CancellationToken;

namespace Zennetia.FleetServer
{
    public partial class FleetServer
    {
        static readonly Dictionary<string, SimpleRepository> Repositories = new Dictionary<string, SimpleRepository>();

        /// <summary>The answer of a method GeoBase computes; false when the method is not one of them.</summary>
        bool TryGeoBase(string target, string method, JArray args, string dataSet, out JToken answer)
        {
            Func<object> work;
            switch (target + "/" + method)
            {
                case "dataquery/QueryStreets":
                    var type = Arg<StreetType>(args[1]);
                    var where = FromWire(args[0]);
                    // A box is widened as LocalDataQuery widens it.
                    work = () => where is BoundingBox box
                        ? GBMarshalHelper.QueryStreets(Widened(box.Rectangle), type, new CancellationToken())
                        : GBMarshalHelper.QueryStreets((LatLon[])where, type, new CancellationToken());
                    break;
                case "dataquery/QueryStreetLinks":
                    var points = (LatLon[])FromWire(args[0]);
                    work = () => StreetAt(points)?.Links ?? new StreetLink[0];
                    break;
                case "dataquery/QuerySpeedLimit":
                    var location = (LatLon)FromWire(args[0]);
                    var spec = (VehicleSpec)FromWire(args[2]);
                    var time = DateTime.Parse((string)args[3], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
                    work = () => DataQuery.QuerySpeedLimit(location, (double)args[1], spec, time);
                    break;
                case "geocoder/GeoCode" when args.Count == 1:
                    var geoCodeArgs = FromWire(args[0]);
                    work = () => GeoCode(geoCodeArgs);
                    break;
                case "autocompletegeocoder/Geocode" when args.Count == 1:
                    var search = (AutocompleteGeocoderBaseArgs)FromWire(args[0]);
                    work = () => AutocompleteGeocoder.Geocode(search);
                    break;
                case "route/GetDirectionsStateless":
                    var route = ServerRoute.Of((JObject)args[0]);
                    var units = args[1].Type == JTokenType.Null ? Settings.Units : Arg<UnitSystem>(args[1]);
                    var culture = args.Count > 2 ? (string)args[2] : null;
                    work = () => route.GetDirections(units, culture);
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

        static Rectangle Widened(Rectangle rect)
        {
            rect.x1 -= 16;
            rect.x2 += 16;
            return rect;
        }

        /// <summary>The street that runs through these points (a street's Points, as a client holds them).</summary>
        static Street StreetAt(LatLon[] points)
        {
            return GBMarshalHelper.QueryStreets(points, StreetType.ALL, new CancellationToken())
                .FirstOrDefault(street => street.Points.SequenceEqual(points));
        }

        /// <summary>A one-line or structured geocode: what LocalGeoCoder's internal coder does after its licence check.</summary>
        static GeocodeAddress[] GeoCode(object args)
        {
            var coder = LocalGeoCoder.Instance;
            var token = new RequestContext().StartRequest();
            if (args is StructuredGeoCodeArgs structured)
            {
                coder.GetInternalCoder(structured, token)(out var found, out _);
                return found;
            }
            var oneLine = (OneLineGeoCodeArgs)args;
            var address = (oneLine.OneLineAddress ?? "").Trim();
            return coder.CheckIfAddressIsALatLon(address)
                ?? coder.GeocodeWithGivenCoder(address, oneLine.Country, oneLine.MaxResults, coder.GetSearchFiles(oneLine.Country), null, GeoCoderIntDesktop.SearchDatabase, token);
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

        /// <summary>A local route over the request's stops. RemoteRoute leaves each stop's check (a
        /// reverse geocode behind the geocoder's licence check) to the server; this one skips it.</summary>
        class ServerRoute : LocalRoute
        {
            public static ServerRoute Of(JObject route)
            {
                RouteStop Stop(JToken stop) => stop == null || stop.Type == JTokenType.Null ? null : (RouteStop)FromWire(stop);
                var result = new ServerRoute { DisableValidationOnAddStop = true };
                result.Start = Stop(route["Start"]);
                result.AddStops((route["Stops"] as JArray ?? new JArray()).Select(Stop).ToArray());
                result.End = Stop(route["End"]);
                return result;
            }

            protected override void ValidateStop(RouteStop stop, RouteStop prev, RouteStop next)
            {
            }
        }
    }
}
