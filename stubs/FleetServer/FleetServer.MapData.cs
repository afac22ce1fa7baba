// Part of the fleet server stand-in (see FleetServer.cs): the map data host. It serves what
// data/mapdata holds under the same paths: manifests (navge-manifests/NAME, NAME-CUSTOMER for a
// fleet's own) and data files (navge-data/FILE, with byte ranges so a download can go on). In a
// manifest it sends, each file's Size and SHA1 are those of the file it holds.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.FleetServer
{
    public partial class FleetServer
    {
        public string DataFolder { get; }

        string MapDataFolder => Path.Combine(DataFolder, "mapdata");

        bool ServeMapData(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            var isManifest = path.StartsWith("navge-manifests/", StringComparison.Ordinal);
            if (!isManifest && !path.StartsWith("navge-data/", StringComparison.Ordinal)) return false;
            var response = context.Response;
            var file = Path.GetFullPath(Path.Combine(MapDataFolder, path));
            if (context.Request.HttpMethod != "GET" || !file.StartsWith(Path.GetFullPath(MapDataFolder), StringComparison.Ordinal) || !File.Exists(file))
            {
                response.StatusCode = 404;
                response.Close();
                return true;
            }
            var bytes = isManifest ? Encoding.UTF8.GetBytes(WithFileFacts(File.ReadAllText(file))) : File.ReadAllBytes(file);
            long from = 0;
            var range = context.Request.Headers["Range"];
            if (range != null && range.StartsWith("bytes=", StringComparison.Ordinal) && long.TryParse(range.Substring(6).Split('-')[0], out from) && from < bytes.Length)
            {
                response.StatusCode = 206;
                response.AddHeader("Content-Range", $"bytes {from}-{bytes.Length - 1}/{bytes.Length}");
            }
            else from = 0;
            response.ContentType = isManifest ? "application/json" : "application/octet-stream";
            response.ContentLength64 = bytes.Length - from;
            try
            {
                response.OutputStream.Write(bytes, (int)from, (int)(bytes.Length - from));
            }
            catch (HttpListenerException)
            {
                // The app stopped the download (paused or cancelled).
            }
            response.Close();
            return true;
        }

        /// <summary>The manifest with the size and SHA-1 of each file held for it.</summary>
        string WithFileFacts(string manifestText)
        {
            var manifest = JObject.Parse(manifestText);
            foreach (var entry in manifest["Files"] as JArray ?? new JArray())
            {
                var file = Path.Combine(MapDataFolder, (string)entry["Url"] ?? "navge-data/" + (string)entry["Filename"]);
                if (!File.Exists(file)) continue;
                var bytes = File.ReadAllBytes(file);
                entry["Size"] = bytes.Length;
                entry["SHA1"] = Convert.ToHexString(SHA1.HashData(bytes));
            }
            return manifest.ToString(Formatting.None);
        }
    }
}
