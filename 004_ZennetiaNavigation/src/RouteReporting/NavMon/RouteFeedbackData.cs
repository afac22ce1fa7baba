using Newtonsoft.Json;

namespace Zennetia.Navigation.RouteReporting.NavMon
{
    /// <summary>The driver's rating of a job's route, as NavMon takes it.</summary>
    public class RouteFeedbackData
    {
        [JsonProperty("jobId")]
        public string JobId { get; set; }

        [JsonProperty("positive")]
        public bool IsPositive { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }
    }
}
