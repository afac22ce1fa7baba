// Part of the fleet server stand-in (see FleetServer.cs): GeoStream, the map-data service that
// GeoBase's GeoStreamRepository calls (POST <name>.ashx?rspformat=json). It speaks GeoBase's JSON
// call protocol: the body is {"_define": {shared values}, "_root": JSONRequest} (method, params,
// id, datasets; {"_r": n} stands for define n), objects name their class in "_class": [type,
// assembly], and the answer is a JSONResponse {result, errorInfo, id}. Every call but Test needs
// an auth token of this server's auth.aspx (cookie "a=" or the URL's "a="): a TEA block under
// AuthKey holding layout 1, a user id of users.json, the client address range and the expiry;
// anything else is answered 401. The answers come from the street tables
// of its data sets (data/geostream/<name>/streets.txt, in the libgeobase stand-in's format):
// settings, the reverse geocode (the nearest street, the number on that side of it) and a route's
// time and distance (the quickest way over the streets); FleetServer.GeoStream.Query.cs answers
// the methods whose answers are GeoBase's own objects (GeoBase's licence checks refuse most of
// them). Other methods answer an RPC error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.GeoBase.Authentication;

namespace Zennetia.FleetServer
{
    public partial class FleetServer
    {
        const string Assembly = "Zennetia.GeoBase";
        static readonly DateTime TokenEpoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        JObject _geoStream;
        readonly Dictionary<string, StreetTable> _dataSets = new Dictionary<string, StreetTable>(StringComparer.OrdinalIgnoreCase);

        string GeoStreamFolder => Path.Combine(DataFolder, "geostream");

        JObject GeoStreamSettings
        {
            get
            {
                lock (_lock)
                    return _geoStream ??= JObject.Parse(File.ReadAllText(Path.Combine(GeoStreamFolder, "geostream.json")));
            }
        }

        bool ServeGeoStream(HttpListenerContext context)
        {
            var request = context.Request;
            var name = request.Url.AbsolutePath.Split('/').Last();
            if (!name.EndsWith(".ashx", StringComparison.OrdinalIgnoreCase)) return false;
            int status = 200;
            JToken body = null;
            try
            {
                JObject call;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) call = ResolveDefines(ParseJson(reader.ReadToEnd()));
                var token = request.Cookies["a"]?.Value ?? request.QueryString["a"];
                if ((string)call["method"] != "Test" && !IsGeoStreamToken(token, request.RemoteEndPoint.Address))
                    status = 401;
                else
                    body = Respond(name.Substring(0, name.Length - 5), call);
            }
            catch (Exception e) when (e is JsonException || e is InvalidCastException || e is NullReferenceException)
            {
                status = 400;
                body = Error(e.Message);
            }
            var response = context.Response;
            response.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(WriteJson(JoinDocuments(body)));
                if ((request.Headers["Accept-Encoding"] ?? "").Contains("gzip"))
                {
                    var zipped = new MemoryStream();
                    using (var gzip = new GZipStream(zipped, CompressionLevel.Fastest)) gzip.Write(bytes, 0, bytes.Length);
                    bytes = zipped.ToArray();
                    response.AddHeader("Content-Encoding", "gzip");
                }
                response.ContentType = "application/json";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
            return true;
        }

        /// <summary>The request's root with every {"_r": n} replaced by define n.</summary>
        static JObject ResolveDefines(JToken wire)
        {
            var defines = wire["_define"] as JObject ?? new JObject();
            JToken Resolve(JToken t)
            {
                if (t is JObject o && o.Count == 1 && o["_r"] != null) return Resolve(defines[(string)o["_r"]].DeepClone());
                if (t is JContainer c)
                    foreach (var child in c.Children().ToList())
                    {
                        var value = child is JProperty p ? p.Value : child;
                        var resolved = Resolve(value);
                        if (!ReferenceEquals(resolved, value)) value.Replace(resolved);
                    }
                return t;
            }
            return (JObject)Resolve(wire["_root"] ?? wire);
        }

        /// <summary>An auth token this server's key opens (see AuthEncoder): layout 1, a known user,
        /// not expired, issued for the client's address range.</summary>
        bool IsGeoStreamToken(string token, IPAddress client)
        {
            if (!Guid.TryParse(token, out var guid)) return false;
            var block = guid.ToByteArray();
            new TEA(AuthKey).Decrypt(block);
            if (block[0] != 1) return false;
            ulong userId = 0;
            for (int i = 0; i < 6; i++) userId |= (ulong)block[1 + i] << (8 * i);
            if (!_users.Any(u => (ulong?)u["id"] == userId)) return false;
            if (TokenEpoch.AddSeconds(BitConverter.ToUInt32(block, 12)) <= DateTime.UtcNow) return false;
            int mask = Math.Min((int)block[7], 32);
            var address = client.MapToIPv4().GetAddressBytes();
            for (int bit = 0; bit < mask; bit++)
                if (((address[bit / 8] ^ block[8 + bit / 8]) & (0x80 >> (bit % 8))) != 0) return false;
            return true;
        }

        static JObject Of(string type, JObject members)
        {
            var o = new JObject { ["_class"] = new JArray(type, Assembly) };
            foreach (var member in members.Properties()) o[member.Name] = member.Value;
            return o;
        }

        /// <summary>The answer to one call, or its failure as the exception the client rebuilds.</summary>
        JObject Respond(string target, JObject call)
        {
            JToken result = null;
            JToken error = JValue.CreateNull();
            try
            {
                result = Call(target, (string)call["method"], (JArray)call["params"] ?? new JArray(), (call["datasets"] as JArray)?.Select(d => (string)d).ToArray());
            }
            catch (Exception e) when (!(e is JsonException))
            {
                error = Of("Zennetia.GeoBase.Internal.ServerExceptionInfo", new JObject
                {
                    ["Message"] = e.Message,
                    ["Source"] = "GeoStream",
                    ["RemoteStackTrace"] = null,
                    ["OriginalExceptionType"] = e.GetType().Name,
                    ["InnerException"] = null,
                });
            }
            return Of("Zennetia.GeoBase.JSON.JSONResponse", new JObject { ["result"] = result, ["errorInfo"] = error, ["id"] = call["id"] ?? 0 });
        }

        JToken Call(string target, string method, JArray args, string[] dataSets)
        {
            if (method == "MultiCall" || method == "MultiCallIgnoreErrors")
            {
                var responses = args.Select(a => Respond(target, (JObject)a)).ToList();
                if (method == "MultiCall" && responses.FirstOrDefault(r => r["errorInfo"].Type != JTokenType.Null) is JObject failed)
                    throw new InvalidOperationException((string)failed["errorInfo"]["Message"]);
                return new JArray(responses);
            }
            var settings = GeoStreamSettings;
            var names = dataSets ?? new[] { (string)settings["defaultDataSet"] };
            var tables = names.Select(DataSet).ToList();
            switch (target.ToLowerInvariant() + "/" + method)
            {
                case "settings/Test": return true;
                case "settings/Version": return settings["version"];
                case "settings/GetCopyrightString": return string.Join("; ", tables.Select(t => t.Info("copyright")));
                case "settings/GetVendorVersion": return string.Join("; ", tables.Select(t => t.Info("vendor")));
                case "settings/GetAvailableData":
                    return new JArray(((JArray)settings["dataSets"]).Select(d => Of("Zennetia.GeoBase.GeoStream.Server.DataSet", new JObject { ["Name"] = d })));
                case "settings/GetDefaultDataSet":
                    return Of("Zennetia.GeoBase.GeoStream.Server.DataSet", new JObject { ["Name"] = settings["defaultDataSet"] });
                case "settings/GetServerInfo": return ServerInfo(settings);
                case "settings/Countries": return new JArray(tables.SelectMany(t => t.Countries.Keys).Distinct());
                case "settings/HaveCountry": return tables.Any(t => t.Countries.ContainsKey((string)args[0]));
                case "settings/GetDrivingSide":
                    var side = tables.Select(t => t.Countries.TryGetValue((string)args[0], out var right) ? (bool?)right : null).FirstOrDefault(s => s != null);
                    return side == null ? "Unknown" : side.Value ? "Right" : "Left";
                case "geocoder/getDatasetHashCode": return tables.Aggregate(0u, (hash, t) => unchecked(hash + t.Hash)).ToString("X");
                case "geocoder/ReverseGeoCode": return ReverseGeoCode(tables, Point(args[0]));
                case "route/GetTimeAndDistanceStateless": return TimeAndDistance(tables, (JObject)args[0], (int)args[1]);
            }
            if (TryGeoBase(target.ToLowerInvariant(), method, args, names[0], out var answer)) return answer;
            throw new MissingMethodException($"GeoStream has no {method} in {target}.ashx.");
        }

        StreetTable DataSet(string name)
        {
            lock (_lock)
            {
                if (_dataSets.TryGetValue(name, out var table)) return table;
                if (!((JArray)GeoStreamSettings["dataSets"]).Any(d => string.Equals((string)d, name, StringComparison.OrdinalIgnoreCase)))
                    throw new ArgumentException($"GeoStream has no data set {name}.");
                return _dataSets[name] = StreetTable.Load(Path.Combine(GeoStreamFolder, name, "streets.txt"));
            }
        }

        JObject ServerInfo(JObject settings)
        {
            var pairs = ((JArray)settings["dataSets"]).Select(name =>
            {
                var table = DataSet((string)name);
                var boxes = table.Countries.Keys.Select(country =>
                {
                    var points = table.Links.Where(l => l.Country == country).SelectMany(l => l.Shape).ToList();
                    var box = Of("Zennetia.GeoBase.BoundingBox", new JObject
                    {
                        ["_items"] = new JArray(points.Min(p => p.Lat), points.Min(p => p.Lon), points.Max(p => p.Lat), points.Max(p => p.Lon)),
                    });
                    return Of("Zennetia.GeoBase.Repositories.RepositoryBoundingBoxData", new JObject
                    {
                        ["Name"] = country,
                        ["Hash"] = table.Hash.ToString("X"),
                        ["BoundingBoxes"] = new JArray(box),
                    });
                });
                return Of("Zennetia.GeoBase.GeoStream.Authentication.NameBoundingBoxPair", new JObject { ["DataSetName"] = name, ["BoundingBoxData"] = new JArray(boxes) });
            });
            var hashes = new JObject
            {
                ["_class"] = new JArray("System.Collections.Generic.Dictionary`2[System.String,System.String]", "System.Private.CoreLib"),
                ["_items"] = new JArray(((JObject)settings["mapStyleHashes"] ?? new JObject()).Properties().Select(p => new JArray(p.Name, p.Value))),
            };
            return Of("Zennetia.GeoBase.GeoStream.Server.ServerInfo", new JObject
            {
                ["DefaultDataSetName"] = settings["defaultDataSet"],
                ["RecommendedTileSize"] = settings["recommendedTileSize"],
                ["DataSetsRepositoryData"] = new JArray(pairs),
                ["MapStyleHashes"] = hashes,
            });
        }

        static StreetTable.Point Point(JToken latLon) => new StreetTable.Point((double)latLon["Lat"], (double)latLon["Lon"]);

        /// <summary>The address at the nearest street: its names, the number interpolated along the
        /// range on the side the point lies, that side's postcode, the city, state and country.</summary>
        static JObject ReverseGeoCode(List<StreetTable> tables, StreetTable.Point point)
        {
            var nearest = tables.SelectMany(t => t.Links).Select(l => (Link: l, At: l.Nearest(point))).OrderBy(n => n.At.Metres).First();
            var link = nearest.Link;
            var left = nearest.At.Left;
            var range = left ? link.LeftRange : link.RightRange;
            var number = 0;
            if (range.First != 0 || range.Last != 0)
            {
                number = (int)Math.Round(range.First + (range.Last - range.First) * nearest.At.Along / link.Length);
                if ((number - range.First) % 2 != 0) number += range.Last >= range.First ? 1 : -1;
            }
            var nameInfos = link.Names.Select((name, i) => Of("Zennetia.GeoBase.Address+NameInfo", new JObject
            {
                ["Name"] = name,
                ["DirectionOnSign"] = "None",
                ["IsHighwayName"] = false,
                ["IsPrimaryName"] = i == 0,
            }));
            return Of("Zennetia.GeoBase.Address", new JObject
            {
                ["number"] = number,
                ["m_nameInfos"] = new JArray(nameInfos),
                ["city"] = link.City,
                ["regions"] = new JArray(link.City, link.State),
                ["region"] = link.State,
                ["postalcode"] = left ? link.LeftZip : link.RightZip,
                ["country"] = link.Country,
            });
        }

        static readonly Dictionary<int, double> MetresPerUnit = new Dictionary<int, double>
        {
            [1] = 0.3048, [2] = 0.9144, [4] = 1609.344, [8] = 1, [16] = 1000, [32] = 1852,
            [64] = StreetTable.EarthRadius, [128] = StreetTable.EarthRadius * Math.PI / 180, [256] = 0.01, [512] = 0.0254, [1024] = 10,
        };

        /// <summary>A route's length (in the DistanceUnit asked for) and travel time (ticks) over the
        /// quickest way from stop to stop.</summary>
        static JObject TimeAndDistance(List<StreetTable> tables, JObject route, int units)
        {
            if (!MetresPerUnit.TryGetValue(units, out var unit)) throw new ArgumentException($"No distance unit {units}.");
            var stops = new[] { route["Start"] }.Concat(route["Stops"] as JArray ?? new JArray()).Concat(new[] { route["End"] })
                .Where(s => s != null && s.Type == JTokenType.Object).Select(s => Point(s["Location"])).ToList();
            if (stops.Count < 2) throw new ArgumentException("A route needs two or more stops.");
            double metres = 0, seconds = 0;
            for (int i = 1; i < stops.Count; i++)
            {
                var leg = tables.Select(t => t.Quickest(stops[i - 1], stops[i])).Where(l => l != null).OrderBy(l => l.Value.Seconds).FirstOrDefault();
                if (leg == null) throw new InvalidOperationException($"No way from stop {i} to stop {i + 1}.");
                metres += leg.Value.Metres;
                seconds += leg.Value.Seconds;
            }
            return Of("Zennetia.GeoBase.Routing.JSONRoute+TimeAndDistance", new JObject
            {
                ["distance"] = metres / unit,
                ["time"] = TimeSpan.FromSeconds(seconds).Ticks,
            });
        }

        /// <summary>A street table (stubs/libgeobase/README.md): nodes and the links between them.</summary>
        class StreetTable
        {
            public const double EarthRadius = 6371000;

            public readonly Dictionary<string, string> Infos = new Dictionary<string, string>();
            public readonly Dictionary<string, bool> Countries = new Dictionary<string, bool>();
            public readonly List<Link> Links = new List<Link>();
            readonly Dictionary<uint, List<Link>> _linksAt = new Dictionary<uint, List<Link>>();
            public uint Hash;

            public readonly struct Point
            {
                public readonly double Lat, Lon;

                public Point(double lat, double lon)
                {
                    Lat = lat;
                    Lon = lon;
                }
            }

            public struct Range
            {
                public int First, Last;
            }

            /// <summary>Where a point is nearest a link: how far off, how far along it, on which side,
            /// the point itself and the shape's segment it lies on (from Shape[Segment - 1]).</summary>
            public struct Position
            {
                public double Metres, Along;
                public bool Left;
                public Point At;
                public int Segment;
            }

            public class Link
            {
                public uint From, To;
                public double Kph, Length;
                public bool OneWay;
                public string[] Names;
                public Range LeftRange, RightRange;
                public string LeftZip, RightZip, City, State, Country;
                public List<Point> Shape;

                /// <summary>The nearest point on the shape, on a local flat earth about the point.</summary>
                public Position Nearest(Point p)
                {
                    var best = new Position { Metres = double.MaxValue };
                    double along = 0, k = Math.Cos(p.Lat * Math.PI / 180) * Math.PI / 180 * EarthRadius, m = Math.PI / 180 * EarthRadius;
                    for (int i = 1; i < Shape.Count; i++)
                    {
                        double ax = (Shape[i - 1].Lon - p.Lon) * k, ay = (Shape[i - 1].Lat - p.Lat) * m;
                        double dx = (Shape[i].Lon - Shape[i - 1].Lon) * k, dy = (Shape[i].Lat - Shape[i - 1].Lat) * m;
                        double segment = Math.Sqrt(dx * dx + dy * dy);
                        double t = segment == 0 ? 0 : Math.Max(0, Math.Min(1, -(ax * dx + ay * dy) / (segment * segment)));
                        double ox = ax + t * dx, oy = ay + t * dy, off = Math.Sqrt(ox * ox + oy * oy);
                        if (off < best.Metres)
                            best = new Position { Metres = off, Along = along + t * segment, Left = dx * -ay - dy * -ax > 0, At = new Point(p.Lat + oy / m, p.Lon + ox / k), Segment = i };
                        along += segment;
                    }
                    best.Along *= along == 0 ? 0 : Length / along;
                    return best;
                }

                public double Seconds(double metres) => metres / (Kph / 3.6);

                /// <summary>The position at the link's To node, or at its From node.</summary>
                public Position End(bool to) => to ? new Position { Along = Length, At = Shape[Shape.Count - 1], Segment = Shape.Count - 1 } : new Position { At = Shape[0], Segment = 1 };

                /// <summary>The shape from one position on the link to another, either way along it.</summary>
                public List<Point> Between(Position from, Position to)
                {
                    var points = new List<Point> { from.At };
                    if (from.Along <= to.Along)
                        for (int i = from.Segment; i < to.Segment; i++) points.Add(Shape[i]);
                    else
                        for (int i = from.Segment - 1; i >= to.Segment; i--) points.Add(Shape[i]);
                    points.Add(to.At);
                    return points;
                }
            }

            public string Info(string key) => Infos.TryGetValue(key, out var value) ? value : "";

            public static double Metres(Point a, Point b)
            {
                double dLat = (b.Lat - a.Lat) * Math.PI / 180, dLon = (b.Lon - a.Lon) * Math.PI / 180;
                double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(a.Lat * Math.PI / 180) * Math.Cos(b.Lat * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
                return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
            }

            public static StreetTable Load(string file)
            {
                var table = new StreetTable { Hash = 2166136261 };
                foreach (var b in File.ReadAllBytes(file)) table.Hash = unchecked((table.Hash ^ b) * 16777619);
                var nodes = new Dictionary<uint, Point>();
                var countries = new Dictionary<string, bool>();
                foreach (var line in File.ReadLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#'))
                {
                    var f = line.Split('|').Select(s => s.Trim()).ToArray();
                    double D(int i) => double.Parse(f[i], CultureInfo.InvariantCulture);
                    Range R(int i)
                    {
                        var r = f[i].Split('-');
                        return f[i].Length == 0 ? new Range() : new Range { First = int.Parse(r[0]), Last = int.Parse(r[1]) };
                    }
                    switch (f[0])
                    {
                        case "info": table.Infos[f[1]] = f[2]; break;
                        case "country": table.Countries[f[1]] = f[3] == "right"; break;
                        case "node": nodes[uint.Parse(f[1])] = new Point(D(2), D(3)); break;
                        case "link":
                            var link = new Link
                            {
                                From = uint.Parse(f[2]), To = uint.Parse(f[3]), Kph = D(4), OneWay = f[6].Split(',').Contains("oneway"),
                                Names = f[7].Split(';').Where(n => n.Length > 0).ToArray(), LeftRange = R(8), RightRange = R(9),
                                LeftZip = f[10], RightZip = f[11], City = f[12], State = f[13], Country = f[14],
                            };
                            link.Shape = new[] { nodes[link.From] }
                                .Concat(f.Length > 15 && f[15].Length > 0 ? f[15].Split(';').Select(p => p.Split(',')).Select(p => new Point(double.Parse(p[0], CultureInfo.InvariantCulture), double.Parse(p[1], CultureInfo.InvariantCulture))) : new Point[0])
                                .Concat(new[] { nodes[link.To] }).ToList();
                            for (int i = 1; i < link.Shape.Count; i++) link.Length += Metres(link.Shape[i - 1], link.Shape[i]);
                            table.Links.Add(link);
                            foreach (var node in new[] { link.From, link.To })
                            {
                                if (!table._linksAt.TryGetValue(node, out var at)) table._linksAt[node] = at = new List<Link>();
                                at.Add(link);
                            }
                            break;
                    }
                }
                return table;
            }

            /// <summary>The quickest way from one point to another, each taken onto its nearest link
            /// (one-way links only forwards), with the points along it; null when there is none.</summary>
            public (double Metres, double Seconds, List<Point> Points)? Quickest(Point from, Point to)
            {
                if (Links.Count == 0) return null;
                Link Near(Point p) => Links.OrderBy(l => l.Nearest(p).Metres).First();
                Link a = Near(from), b = Near(to);
                Position pa = a.Nearest(from), pb = b.Nearest(to);
                double sa = pa.Along, sb = pb.Along;
                (double Metres, double Seconds, List<Point> Points)? best = null;
                void Offer(double metres, double seconds, Func<List<Point>> points)
                {
                    if (best == null || seconds < best.Value.Seconds) best = (metres, seconds, points());
                }
                if (a == b && (sb >= sa || !a.OneWay)) Offer(Math.Abs(sb - sa), a.Seconds(Math.Abs(sb - sa)), () => a.Between(pa, pb));
                // Dijkstra from the ends of a the start may reach, to the ends of b that reach the goal;
                // each node keeps the link it was reached by (a: from the start).
                var done = new Dictionary<uint, (double Metres, double Seconds, Link By)>();
                var queue = new PriorityQueue<(uint Node, double Metres, double Seconds, Link By), double>();
                queue.Enqueue((a.To, a.Length - sa, a.Seconds(a.Length - sa), a), a.Seconds(a.Length - sa));
                if (!a.OneWay) queue.Enqueue((a.From, sa, a.Seconds(sa), a), a.Seconds(sa));
                while (queue.TryDequeue(out var at, out _))
                {
                    if (done.ContainsKey(at.Node)) continue;
                    done[at.Node] = (at.Metres, at.Seconds, at.By);
                    foreach (var link in _linksAt[at.Node])
                    {
                        if (link.OneWay && link.From != at.Node) continue;
                        var next = link.From == at.Node ? link.To : link.From;
                        if (!done.ContainsKey(next)) queue.Enqueue((next, at.Metres + link.Length, at.Seconds + link.Seconds(link.Length), link), at.Seconds + link.Seconds(link.Length));
                    }
                }
                // The points from the start to the node b is entered at, then along b to the goal.
                List<Point> Way(uint node)
                {
                    var way = b.Between(b.End(node == b.To), pb);
                    for (var n = node; ; )
                    {
                        var by = done[n].By;
                        way.InsertRange(0, by == a ? a.Between(pa, a.End(n == a.To)) : by.Between(by.End(n != by.To), by.End(n == by.To)));
                        if (by == a) return way;
                        n = by.From == n ? by.To : by.From;
                    }
                }
                if (done.TryGetValue(b.From, out var viaFrom)) Offer(viaFrom.Metres + sb, viaFrom.Seconds + b.Seconds(sb), () => Way(b.From));
                if (!b.OneWay && done.TryGetValue(b.To, out var viaTo)) Offer(viaTo.Metres + b.Length - sb, viaTo.Seconds + b.Seconds(b.Length - sb), () => Way(b.To));
                return best;
            }
        }
    }
}
