using Newtonsoft.Json;

namespace Zennetia.Navigation.NavMon.CommsRequests
{
    /// <summary>NavMon's answer to an ETA update: whether it took it.</summary>
    public class RouteStatusEtaResponse
    {
        [JsonProperty("accepted")]
        public bool Accepted { get; set; }
    }

    /// <summary>NavMon's answer to a batch of positions: how many it took.</summary>
    public class RouteStatusPositionsResponse
    {
        [JsonProperty("accepted")]
        public int Accepted { get; set; }
    }

    /// <summary>NavMon's answer to route data.</summary>
    public class SendRouteDataResponse
    {
        [JsonProperty("accepted")]
        public bool Accepted { get; set; }
    }

    /// <summary>NavMon's answer to route feedback.</summary>
    public class SendRouteFeedbackResponse
    {
        [JsonProperty("accepted")]
        public bool Accepted { get; set; }
    }

    /// <summary>Whether the fleet wants route status reported, and how often.</summary>
    public class RouteStatusConfigurationResponse
    {
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("etaUpdateIntervalSeconds")]
        public int EtaUpdateIntervalSeconds { get; set; }

        [JsonProperty("positionsUpdateIntervalSeconds")]
        public int PositionsUpdateIntervalSeconds { get; set; }
    }

    /// <summary>The request for the route-status configuration.</summary>
    public class RouteStatusConfigurationRequest : Comms.CommsRequest<RouteStatusConfigurationResponse>
    {
        public RouteStatusConfigurationRequest(Comms.IServer server)
            : base(server, Comms.HttpMethod.GET, "navmon/routestatus/configuration", null, null,
                JsonConvert.DeserializeObject<RouteStatusConfigurationResponse>)
        {
        }
    }
}
