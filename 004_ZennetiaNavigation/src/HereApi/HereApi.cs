using System;
using System.Globalization;
using System.Net.Http;

namespace Zennetia.Navigation.HereApi
{
    /// <summary>
    /// HERE's real-time traffic service: the flow (TrafficML) within a radius of a place, asked of
    /// the live traffic address in the preferences with the app id and code.
    /// </summary>
    public class HereApi : IHereApi
    {
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly IPreferenceService _preferences;

        public HereApi(IPreferenceService preferences)
        {
            _preferences = preferences;
        }

        /// <summary>The radius is in metres.</summary>
        public string GetLiveTrafficData(double latitude, double longitude, double radius)
        {
            var url = _preferences.LiveTrafficUrl;
            var query = string.Format(CultureInfo.InvariantCulture, "app_id={0}&app_code={1}&prox={2},{3},{4}",
                Uri.EscapeDataString(_preferences.LiveTrafficAppId ?? string.Empty), Uri.EscapeDataString(_preferences.LiveTrafficAppCode ?? string.Empty),
                latitude, longitude, (int)radius);
            var response = Http.GetAsync(url + (url.Contains("?") ? "&" : "?") + query).Result;
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
