// Part of the fleet server stand-in (see FleetServer.cs): the Navigo route service that GeoBase's
// NavigoServiceBridge.GetDirections calls (POST /navigo; the caller gives the address). The body
// names a configuration of data/navigo.json and its password and lists the stops as the path
// service takes them: {"ConfigId", "Password", "Stops": [{"Type", "Location": {"Lat", "Lon"}}]}.
// The answer is in the path service's reply form, {"Routes": [{"Legs": [{"Duration" (seconds),
// "Distance" (metres), "Path": [{"Lat", "Lon"}...]}...]}]}: each leg the quickest way from stop to
// stop over the street table of the configuration's GeoStream data set (StreetTable.Quickest in
// FleetServer.GeoStream.cs). An unknown configuration, a wrong password or stops with no way
// between them answer {"Error": {"Type", "Message"}}.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Zennetia.FleetServer
{
    public partial class FleetServer
    {
        (int, JToken) Navigo(JObject request)
        {
            var config = Read(DataFolder, "navigo.json").FirstOrDefault(c => (string)c["configId"] == (string)request["ConfigId"]);
            if (config == null || (string)config["password"] != (string)request["Password"])
                return (401, NavigoError("Unauthorized", "The configuration or its password is wrong."));
            var table = DataSet((string)config["dataSet"]);
            var stops = ((JArray)request["Stops"]).Select(s => Point(s["Location"])).ToList();
            var legs = new JArray();
            for (int i = 1; i < stops.Count; i++)
            {
                var leg = table.Quickest(stops[i - 1], stops[i]);
                if (leg == null) return (404, NavigoError("NoRoute", $"No way from stop {i} to stop {i + 1}."));
                legs.Add(new JObject
                {
                    ["Duration"] = (int)Math.Round(leg.Value.Seconds),
                    ["Distance"] = (int)Math.Round(leg.Value.Metres),
                    ["Path"] = new JArray(leg.Value.Points.Select(p => new JObject { ["Lat"] = p.Lat, ["Lon"] = p.Lon })),
                });
            }
            return (200, new JObject { ["Routes"] = new JArray(new JObject { ["Legs"] = legs }) });
        }

        static JObject NavigoError(string type, string message) =>
            new JObject { ["Error"] = new JObject { ["Type"] = type, ["Message"] = message } };
    }
}
