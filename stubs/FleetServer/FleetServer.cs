// Stand-in for the fleet back office (TDE) and NavMon that the navigation app talks to; the real
// servers can't be had here. It listens on 127.0.0.1 only and answers from its data folder
// (users.json: drivers, their passwords, regions and settings; vehicles.json; alerts.json) and
// from what the app sent it (sign-in tokens, feedback, route status). Licence and permission
// requests are always refused. The map data host is in FleetServer.MapData.cs, auth.aspx in
// FleetServer.Auth.cs, GeoStream in FleetServer.GeoStream.cs, the Navigo route service in
// FleetServer.Navigo.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.FleetServer
{
    public partial class FleetServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly JArray _users;
        readonly JArray _vehicles;
        readonly JArray _alerts;
        readonly object _lock = new object();
        readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        readonly List<JObject> _feedback = new List<JObject>();
        readonly Dictionary<string, JObject> _etas = new Dictionary<string, JObject>();
        readonly Dictionary<string, List<JObject>> _positions = new Dictionary<string, List<JObject>>();
        readonly List<JToken> _routes = new List<JToken>();
        Thread _thread;

        public FleetServer(string dataFolder, int port)
        {
            Port = port;
            DataFolder = dataFolder;
            _users = Read(dataFolder, "users.json");
            _vehicles = Read(dataFolder, "vehicles.json");
            _alerts = Read(dataFolder, "alerts.json");
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public int Port { get; }

        public string Url => $"http://127.0.0.1:{Port}";

        /// <summary>Feedback received so far, in order.</summary>
        public IReadOnlyList<JObject> Feedback { get { lock (_lock) return _feedback.ToList(); } }

        /// <summary>The last ETA update received for a job, or null.</summary>
        public JObject LastEta(string jobId) { lock (_lock) return _etas.TryGetValue(jobId, out var eta) ? eta : null; }

        /// <summary>The position batches received for a job.</summary>
        public IReadOnlyList<JObject> Positions(string jobId) { lock (_lock) return _positions.TryGetValue(jobId, out var p) ? p.ToList() : new List<JObject>(); }

        /// <summary>Starts answering (again, after Stop: what it was sent so far is kept).</summary>
        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "FleetServer" };
            _thread.Start();
        }

        /// <summary>Stops answering, as a server that went down.</summary>
        public void Stop()
        {
            _listener.Stop();
            _thread?.Join();
        }

        public void Dispose()
        {
            if (_listener.IsListening) _listener.Stop();
            _listener.Close();
        }

        static JArray Read(string folder, string name)
        {
            var path = Path.Combine(folder, name);
            return File.Exists(path) ? JArray.Parse(File.ReadAllText(path)) : new JArray();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            if (ServeMapData(context) || ServeAuth(context) || ServeGeoStream(context) || ServeNavigation(context)) return;
            var request = context.Request;
            int status;
            JToken body;
            try
            {
                string text;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
                (status, body) = Route(request.HttpMethod, request.Url.AbsolutePath.Trim('/'), request.QueryString, request.Headers["Authorization"], text);
            }
            catch (Exception e)
            {
                (status, body) = (400, Error(e.Message));
            }
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        (int, JToken) Route(string method, string path, System.Collections.Specialized.NameValueCollection query, string authorization, string text)
        {
            var parts = path.Split('/');
            if (parts[0] == "licence" || parts[0] == "license" || path.StartsWith("v1/permissions"))
                return (403, Error("No licence or permission is granted here."));
            if (method == "POST" && path == "v1/login") return Login(JObject.Parse(text), query["region"]);
            if (method == "POST" && path == "navigo") return Navigo(JObject.Parse(text));
            if (method == "GET" && path == "v1/users/discovery") return (200, new JObject { ["locations"] = User(query["username"])?["regions"] ?? new JArray() });

            var user = UserOfToken(authorization);
            if (user == null) return (401, Error("Not signed in."));
            var username = (string)user["username"];

            if (method == "GET" && path == "v1/driver") return (200, Driver(user));
            if (method == "GET" && parts.Length == 3 && parts[0] == "v2" && parts[1] == "vehicles")
            {
                var vehicle = _vehicles.FirstOrDefault(v => (string)v["id"] == parts[2]);
                return vehicle == null ? (404, Error($"No vehicle {parts[2]}.")) : (200, new JArray(vehicle));
            }
            if (method == "GET" && path == "v1/alerts")
            {
                var since = DateTime.Parse(query["since"] ?? DateTime.MinValue.ToString("o"), null, System.Globalization.DateTimeStyles.RoundtripKind).ToUniversalTime();
                var alerts = _alerts.Where(a => a["usernames"] == null || a["usernames"].Any(u => (string)u == username))
                    .Where(a => ((DateTime)a["created"]).ToUniversalTime() > since)
                    .Select(a => new JObject { ["id"] = a["id"], ["title"] = a["title"], ["message"] = a["message"], ["created"] = a["created"] });
                return (200, new JObject { ["alerts"] = new JArray(alerts) });
            }
            if (method == "POST" && path == "v1/feedback")
            {
                var feedback = JObject.Parse(text);
                feedback["username"] = username;
                lock (_lock) _feedback.Add(feedback);
                return (200, new JObject { ["received"] = true });
            }
            if (method == "GET" && path == "v1/feedback")
                return (200, new JArray(Feedback.Where(f => (string)f["username"] == username)));
            if (parts[0] == "navmon") return NavMon(method, parts, text);
            if (path == "execute") return Execute(method, query) ?? (404, Error($"No {method} {path} here."));
            return (404, Error($"No {method} {path} here."));
        }

        (int, JToken) Login(JObject credentials, string region)
        {
            var user = User((string)credentials["username"]);
            if (user == null || (string)user["password"] != (string)credentials["password"])
                return (401, Error("The username or password is wrong."));
            if (region != null && !user["regions"].Any(r => string.Equals((string)r, region, StringComparison.OrdinalIgnoreCase)))
                return (401, Error($"{user["username"]} is not known in {region}."));
            var token = Guid.NewGuid().ToString("N");
            lock (_lock) _tokens[token] = (string)user["username"];
            var seconds = (double?)credentials["expires"] ?? 0;
            var expiry = DateTime.UtcNow.AddSeconds(seconds > 0 ? seconds : 30 * 24 * 3600);
            return (200, new JObject { ["token"] = token, ["expiry"] = expiry });
        }

        /// <summary>The driver, his settings and the account's navigation licence, as three bodies.</summary>
        JToken Driver(JToken user)
        {
            var driver = new JObject();
            // The back office names the map's GeoStream and the live traffic feed: this server.
            var settings = (JObject)(user["settings"]?.DeepClone() ?? new JObject());
            settings["navGeostreamTilesUrl"] ??= $"{Url}/geostream";
            settings["hereApiBaseUrl"] ??= $"{Url}/traffic/flow.xml";
            foreach (var name in new[] { "id", "username", "firstname", "surname", "nickname", "emailAddress", "customerId", "unitId", "tags" })
                if (user[name] != null) driver[name] = user[name];
            return new JArray(
                new JObject { ["body"] = driver },
                new JObject { ["body"] = settings },
                new JObject { ["body"] = new JObject { ["navType"] = user["navType"] ?? "GlobalEdition", ["homeNav"] = user["homeNav"] ?? true } });
        }

        (int, JToken) NavMon(string method, string[] parts, string text)
        {
            var path = string.Join("/", parts.Skip(1));
            if (method == "GET" && path == "routestatus/configuration")
                return (200, new JObject { ["enabled"] = true, ["etaUpdateIntervalSeconds"] = 30, ["positionsUpdateIntervalSeconds"] = 10 });
            if (method == "POST" && path == "routestatus/eta")
            {
                var eta = JObject.Parse(text);
                lock (_lock) _etas[(string)eta["jobId"]] = eta;
                return (200, new JObject { ["accepted"] = true });
            }
            if (method == "POST" && path == "routestatus/positions")
            {
                var batch = JObject.Parse(text);
                var jobId = (string)batch["jobId"];
                lock (_lock)
                {
                    if (!_positions.TryGetValue(jobId, out var list)) _positions[jobId] = list = new List<JObject>();
                    list.Add(batch);
                }
                return (200, new JObject { ["accepted"] = ((JArray)batch["headings"])?.Count ?? 0 });
            }
            if (method == "GET" && parts.Length == 3 && parts[1] == "routestatus")
            {
                var jobId = parts[2];
                return (200, new JObject { ["eta"] = LastEta(jobId), ["positions"] = new JArray(Positions(jobId)) });
            }
            if (method == "POST" && (path == "routes" || path == "routes/feedback"))
            {
                lock (_lock) _routes.Add(JToken.Parse(text));
                return (200, new JObject { ["accepted"] = true });
            }
            return NavMonSearch(method, path, text) ?? (404, Error($"No {method} navmon/{path} here."));
        }

        JToken User(string username) =>
            _users.FirstOrDefault(u => string.Equals((string)u["username"], username, StringComparison.OrdinalIgnoreCase));

        JToken UserOfToken(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer ")) return null;
            lock (_lock) return _tokens.TryGetValue(authorization.Substring(7), out var username) ? User(username) : null;
        }

        static JObject Error(string message) => new JObject { ["error"] = message };
    }
}
