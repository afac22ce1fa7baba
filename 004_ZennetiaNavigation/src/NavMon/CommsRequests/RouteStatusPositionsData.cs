using System;
using Newtonsoft.Json;

namespace Zennetia.Navigation.NavMon.CommsRequests
{
    /// <summary>
    /// A batch of the vehicle's positions on a job's route, sent to NavMon: the points encoded in
    /// one string, with heading, speed and whether the vehicle was on the route and on a road.
    /// </summary>
    public partial class RouteStatusPositionsData
    {
        [JsonProperty("jobId")]
        public string JobId { get; set; }

        [JsonProperty("reportTime")]
        public DateTime ReportTimeUtc { get; set; }

        [JsonProperty("positions")]
        public string EncodedPositions { get; set; }

        [JsonProperty("headings")]
        public uint[] Headings { get; set; }

        [JsonProperty("speedsKmh")]
        public uint[] SpeedsKmh { get; set; }

        [JsonProperty("onRoute")]
        public bool[] OnRoute { get; set; }

        [JsonProperty("onRoad")]
        public bool[] OnRoad { get; set; }
    }
}
