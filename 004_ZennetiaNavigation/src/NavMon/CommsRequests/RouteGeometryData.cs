using Newtonsoft.Json;

namespace Zennetia.Navigation.NavMon.CommsRequests
{
    /// <summary>A job's planned route as NavMon takes it: the path encoded in one string.</summary>
    public class RouteGeometryData
    {
        [JsonProperty("jobId")]
        public string JobId { get; set; }

        [JsonProperty("path")]
        public string EncodedPath { get; set; }
    }
}
