using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Mapping
{
    /// <summary>
    /// The GeoStream tile server of the map: its server info (styles' versions, data sets,
    /// traffic supplements), the style address for the map's mode, and the map's geostream://
    /// addresses turned into the server's with the auth token and map style hash.
    /// </summary>
    public class MapTileServer : IMapTileServer
    {
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly IEventBus _eventBus;
        readonly IPreferenceService _preferences;
        string _serverUrl = string.Empty;

        public MapTileServer(IEventBus eventBus, IPreferenceService preferences)
        {
            _eventBus = eventBus;
            _preferences = preferences;
        }

        public MapTileServerInfo MapTileServerInfo { get; private set; } = new MapTileServerInfo();

        public bool HasServerInfo => MapTileServerInfo.HasValidServerInfo;

        public void SetServerUrl(string url)
        {
            _serverUrl = (url ?? string.Empty).TrimEnd('/');
        }

        /// <summary>Asks the server for its info; the map's resource manager takes it from the event bus.</summary>
        public void RefreshServerInfo()
        {
            try
            {
                var response = Http.GetAsync(_serverUrl + "/serverinfo?a=" + Uri.EscapeDataString(_preferences.GeoStreamAuthToken ?? string.Empty)).Result;
                response.EnsureSuccessStatusCode();
                var info = new MapTileServerInfo(response.Content.ReadAsStringAsync().Result);
                if (string.IsNullOrEmpty(info.ServerUrl)) info.ServerUrl = _serverUrl;
                if (string.IsNullOrEmpty(info.AuthToken)) info.AuthToken = _preferences.GeoStreamAuthToken ?? string.Empty;
                MapTileServerInfo = info;
                _preferences.GeoStreamServerInfo = info.ToJson();
                _eventBus.Post(info);
            }
            catch (Exception e)
            {
                Logger.Log(LogType.Map, $"The map server info was not had from {_serverUrl}: {e.Message}");
            }
        }

        /// <summary>The hash the server knows the data sets of a tile address by (MD5 or SHA-512 of the names and address).</summary>
        public string CalculateDataSetHash(string url, AuthVersion authVersion)
        {
            var text = Encoding.UTF8.GetBytes(MapTileServerInfo.DataSetNamesString + "|" + url);
            using (HashAlgorithm hash = authVersion == AuthVersion.Version1_MD5 ? MD5.Create() : SHA512.Create())
            {
                return string.Concat(hash.ComputeHash(text).Select(b => b.ToString("x2")));
            }
        }

        public string TransformUrl(ResourceKind kind, string url)
        {
            if (string.IsNullOrEmpty(url) || !url.StartsWith(TileUrlParser.GeoStreamPrefix, StringComparison.OrdinalIgnoreCase)) return url;
            var server = string.IsNullOrEmpty(MapTileServerInfo.ServerUrl) ? _serverUrl : MapTileServerInfo.ServerUrl.TrimEnd('/');
            return server + "/" + url.Substring(TileUrlParser.GeoStreamPrefix.Length)
                .Replace(TileUrlParser.AuthReplacementToken, Uri.EscapeDataString(MapTileServerInfo.AuthToken ?? string.Empty))
                .Replace(TileUrlParser.MapStyleHashReplacementToken, MapTileServerInfo.MapStyleHash ?? string.Empty);
        }

        /// <summary>The style of the map's mode (day, night or satellite) at its version, with the traffic layer asked for.</summary>
        public string GetStyleUrl(MapStyleArgs mapStyleArgs)
        {
            var info = MapTileServerInfo;
            string name, version;
            if (mapStyleArgs.IsSatelliteMode) (name, version) = (MapStyle.NavigationSatelliteMode, info.SatelliteMapStyleVersion);
            else if (mapStyleArgs.IsNightMode) (name, version) = (MapStyle.NavigationNightMode, info.NightMapStyleVersion);
            else (name, version) = (MapStyle.NavigationDayMode, info.DayMapStyleVersion);
            var url = $"{TileUrlParser.GeoStreamPrefix}styles/{name}.json?v={version}&{TileUrlParser.UrlQueryKeyMapStyleHash}={TileUrlParser.MapStyleHashReplacementToken}&{TileUrlParser.UrlQueryKeyAccessToken}={TileUrlParser.AuthReplacementToken}";
            if (mapStyleArgs.IsTrafficEnabled)
            {
                var traffic = mapStyleArgs.IsNightMode ? info.NightModeTrafficSupplement : info.TrafficSupplement;
                if (!string.IsNullOrEmpty(traffic)) url += "&traffic=" + Uri.EscapeDataString(traffic) + (mapStyleArgs.ShouldShowFastTraffic ? "&fast=1" : string.Empty);
            }
            return url;
        }

        /// <summary>A tile the server no longer has (gone, not found) means its data sets changed since the info was had.</summary>
        public bool IsFailureDueToSeverInfoOutOfDate(HttpRequestStatus status) => status.ResponseCode == 404 || status.ResponseCode == 410;

        public void SetServerInfoOutOfDate()
        {
            MapTileServerInfo = new MapTileServerInfo { ServerUrl = MapTileServerInfo.ServerUrl, AuthToken = MapTileServerInfo.AuthToken };
        }
    }
}
