using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zennetia.Navigation.Comms
{
    /// <summary>The fleet alerts the back office holds for the driver.</summary>
    public class NavigoAlertResponse
    {
        [JsonProperty("alerts")]
        public List<NavigoAlert> Alerts { get; set; } = new List<NavigoAlert>();
    }

    /// <summary>One fleet alert: a message from the fleet office to the driver.</summary>
    public class NavigoAlert
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }
    }
}
