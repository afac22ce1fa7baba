using System;
using Newtonsoft.Json;

namespace Zennetia.Navigation.Comms
{
    /// <summary>The back office's answer to a sign-in: the token and when it expires.</summary>
    public class LoginResponse
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("expiry")]
        public DateTime Expiry { get; set; }
    }

    /// <summary>The server locations (regions) where a username is known.</summary>
    public class UserDiscoveryResponse
    {
        [JsonProperty("locations")]
        public string[] Locations { get; set; } = new string[0];
    }
}
