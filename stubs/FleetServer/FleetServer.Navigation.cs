// Part of the fleet server stand-in (see FleetServer.cs): what the app's navigation asks of the
// back office, NavMon, GeoStream and the traffic service, answered from data/navigation:
// customer sites by their location id (sites.json, TDE's Nav_Site_Retrieve template), NavMon's
// search suggestions (sites, POIs of pois.json and markers whose name or address holds what was
// typed, or the POIs of the types asked for, within the radius, nearest first), the fleet's
// marker categories and markers (markers.json), GeoStream's server info, styles and tiles (a tile
// lists the links of the map data's street tables that reach into it), and HERE's traffic flow
// (traffic.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.FleetServer
{
    public partial class FleetServer
    {
        string NavigationFolder => Path.Combine(DataFolder, "navigation");

        JToken ReadNavigation(string name) => JToken.Parse(File.ReadAllText(Path.Combine(NavigationFolder, name)));

        /// <summary>TDE's templates: a customer site by its location id.</summary>
        (int, JToken)? Execute(string method, System.Collections.Specialized.NameValueCollection query)
        {
            if (method != "GET" || query["template"] != "Nav_Site_Retrieve") return null;
            var entry = ReadNavigation("sites.json").FirstOrDefault(s => string.Equals((string)s["customerLocationId"], query["CustLocId"], StringComparison.OrdinalIgnoreCase));
            return entry == null ? (404, Error($"No customer location {query["CustLocId"]}.")) : (200, entry["site"]);
        }

        /// <summary>NavMon's search and marker endpoints.</summary>
        (int, JToken)? NavMonSearch(string method, string path, string text)
        {
            if (method != "POST") return null;
            var request = string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text);
            var markers = ReadNavigation("markers.json");
            switch (path)
            {
                case "search/suggestions": return (200, new JObject { ["suggestions"] = new JArray(Suggestions(request, markers)) });
                case "markers/categories": return (200, new JObject { ["categories"] = markers["categories"] });
                case "markers/bycategory":
                    var ids = request["categoryIds"]?.Values<string>().ToList() ?? new List<string>();
                    return (200, new JObject { ["suggestions"] = new JArray(Nearest(request, markers["markers"].Where(m => ids.Contains((string)m["categoryId"])).Select(MarkerSuggestion))) });
                case "markers/search":
                    var main = request["mainCategories"]?.Values<string>().ToList() ?? new List<string>();
                    var categories = markers["categories"].Where(c => main.Count == 0 || main.Contains((string)c["mainCategory"])).Select(c => (string)c["id"]).ToList();
                    var matches = Nearest(request, markers["markers"].Where(m => categories.Contains((string)m["categoryId"]))).ToList();
                    return (200, new JObject { ["status"] = "ok", ["totalMatches"] = matches.Count, ["matches"] = new JArray(matches) });
            }
            return null;
        }

        IEnumerable<JToken> Suggestions(JObject request, JToken markers)
        {
            var query = (string)request["query"];
            var poiTypes = request["poiTypes"]?.Values<string>().ToList();
            var pois = ReadNavigation("pois.json");
            if (poiTypes != null && poiTypes.Count > 0)
            {
                return Nearest(request, pois.Where(p => poiTypes.Contains((string)p["poiType"])).Where(p => Within(request, p)));
            }
            if (string.IsNullOrWhiteSpace(query)) return Enumerable.Empty<JToken>();
            bool Matches(params string[] texts) => texts.Any(t => t != null && t.IndexOf(query.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            var sites = ReadNavigation("sites.json").Select(s => s["site"])
                .Where(s => Matches((string)s["name"], (string)s["addresses"]?[0]?["street"]))
                .Select(s => (JToken)new JObject
                {
                    ["name"] = s["name"], ["street"] = $"{s["addresses"]?[0]?["number"]} {s["addresses"]?[0]?["street"]}".Trim(),
                    ["city"] = s["addresses"]?[0]?["city"], ["region"] = s["addresses"]?[0]?["region"], ["postCode"] = s["addresses"]?[0]?["postcode"],
                    ["lat"] = s["position"]["lat"], ["lon"] = s["position"]["lon"],
                });
            var places = pois.Where(p => Matches((string)p["name"], (string)p["street"]));
            var fleetMarkers = markers["markers"].Where(m => Matches((string)m["name"], (string)m["address"])).Select(MarkerSuggestion);
            return Nearest(request, sites.Concat(places).Concat(fleetMarkers));
        }

        static JToken MarkerSuggestion(JToken marker) => new JObject
        {
            ["name"] = marker["name"], ["street"] = marker["address"], ["lat"] = marker["lat"], ["lon"] = marker["lon"], ["markerId"] = marker["markerId"],
        };

        /// <summary>Nearest the request's place first, at most its limit.</summary>
        static IEnumerable<JToken> Nearest(JObject request, IEnumerable<JToken> places)
        {
            var limit = (int?)request["limit"] ?? 0;
            var ordered = places.OrderBy(p => Meters(request, p));
            return limit > 0 ? ordered.Take(limit) : ordered;
        }

        static bool Within(JObject request, JToken place)
        {
            var radius = (double?)request["radiusMeters"] ?? 0;
            return radius <= 0 || Meters(request, place) <= radius;
        }

        static double Meters(JObject request, JToken place)
        {
            double lat1 = (double?)request["lat"] ?? 0, lon1 = (double?)request["lon"] ?? 0;
            double lat2 = (double)place["lat"], lon2 = (double)place["lon"];
            if (lat1 == 0 && lon1 == 0) return 0;
            var dLat = (lat2 - lat1) * Math.PI / 180;
            var dLon = (lon2 - lon1) * Math.PI / 180;
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>GeoStream (the map's tile server) and HERE's traffic flow; no sign-in, the tile token rides in the address.</summary>
        bool ServeNavigation(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            byte[] body = null;
            var type = "application/json";
            if (path == "geostream/serverinfo")
            {
                var info = (JObject)ReadNavigation("geostream/serverinfo.json");
                info["ServerUrl"] = $"{Url}/geostream";
                info["AuthToken"] = context.Request.QueryString["a"] ?? string.Empty;
                body = Encoding.UTF8.GetBytes(info.ToString(Formatting.None));
            }
            else if (path.StartsWith("geostream/styles/", StringComparison.Ordinal))
            {
                var file = Path.Combine(NavigationFolder, "geostream", "styles", Path.GetFileName(path));
                if (File.Exists(file)) body = File.ReadAllBytes(file);
            }
            else if (path == "geostream/tile.aspx")
            {
                body = Tile(context.Request.QueryString["t"]);
                type = "application/vnd.zennetia.tile+json";
            }
            else if (path.StartsWith("traffic/", StringComparison.Ordinal))
            {
                // Every traffic/ address gets the same traffic.xml, whatever area its query asks
                // for. HERE's flow service answers only for the area named in the request.
                body = File.ReadAllBytes(Path.Combine(NavigationFolder, "traffic.xml"));
                type = "text/xml";
            }
            else
            {
                return false;
            }
            var response = context.Response;
            response.StatusCode = body == null ? 404 : 200;
            if (body != null)
            {
                response.ContentType = type;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            response.Close();
            return true;
        }

        /// <summary>"xyz/Z/X/Y.mvt": the links of the street tables with a point in the tile, as JSON lines.</summary>
        byte[] Tile(string tile)
        {
            var parts = (tile ?? string.Empty).Replace("xyz/", string.Empty).Split('/', '.');
            if (parts.Length < 3 || !int.TryParse(parts[0], out var z) || !int.TryParse(parts[1], out var x) || !int.TryParse(parts[2], out var y)) return null;
            double Lon(int tx) => tx / Math.Pow(2, z) * 360 - 180;
            double Lat(int ty) => 180 / Math.PI * Math.Atan(Math.Sinh(Math.PI - 2 * Math.PI * ty / Math.Pow(2, z)));
            double west = Lon(x), east = Lon(x + 1), north = Lat(y), south = Lat(y + 1);
            var links = new JArray();
            foreach (var table in Directory.GetFiles(MapDataFolder, "*.gbfs", SearchOption.AllDirectories))
            {
                var nodes = new Dictionary<string, (double lat, double lon)>();
                foreach (var line in File.ReadLines(table).Select(l => l.Split('|').Select(f => f.Trim()).ToArray()))
                {
                    if (line[0] == "node" && line.Length >= 4)
                        nodes[line[1]] = (double.Parse(line[2], System.Globalization.CultureInfo.InvariantCulture), double.Parse(line[3], System.Globalization.CultureInfo.InvariantCulture));
                    else if (line[0] == "link" && line.Length >= 8 && nodes.ContainsKey(line[2]) && nodes.ContainsKey(line[3])
                             && new[] { nodes[line[2]], nodes[line[3]] }.Any(n => n.lat <= north && n.lat >= south && n.lon >= west && n.lon <= east))
                        links.Add(new JObject { ["id"] = line[1], ["name"] = line[7], ["type"] = line[5] });
                }
            }
            return Encoding.UTF8.GetBytes(new JObject { ["z"] = z, ["x"] = x, ["y"] = y, ["links"] = links }.ToString(Formatting.None));
        }
    }
}
