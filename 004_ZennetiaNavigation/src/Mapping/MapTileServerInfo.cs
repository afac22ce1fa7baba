/*
 * JSON data type describing the map tile server: its URL, auth token and data sets, plus the style
 * and supplement versions used for map styles and traffic. It can be built empty, from a JSON
 * string through the JsonDataType base, or from every value at once. HasValidServerInfo treats the
 * info as usable only when a day style version is present.
 */
using Newtonsoft.Json;
using Zennetia.Navigation.Comms;

namespace Zennetia.Navigation.Mapping
{
    public class MapTileServerInfo : JsonDataType
    {
        /// <summary>
        /// Each attributed property is left out of serialised JSON when it is null or has its
        /// default value. A JSON null leaves the current value in place.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ServerUrl { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string AuthToken { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string MapStyleHash { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string[] DataSetNames { get; set; }

        /// <summary>
        /// Joins DataSetNames with commas: ["a","b"] gives "a,b", and both null and an empty array
        /// give an empty string.
        /// </summary>
        public string DataSetNamesString
        {
            get
            {
                if (DataSetNames == null)
                {
                    return string.Empty;
                }
                return string.Join(",", DataSetNames);
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ServerVersion { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DayMapStyleVersion { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string NightMapStyleVersion { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SatelliteMapStyleVersion { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SpeedLimitsSupplement { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TrafficSupplement { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string NightModeTrafficSupplement { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TrafficSupplementGuidance { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string NightModeTrafficSupplementGuidance { get; set; }

        /// <summary>
        /// Only DayMapStyleVersion is checked. Null, empty or whitespace counts as invalid,
        /// whatever the other fields hold.
        /// </summary>
        public bool HasValidServerInfo => !string.IsNullOrWhiteSpace(DayMapStyleVersion);

        /// <summary>
        /// Every string property starts empty and DataSetNames starts as a zero-length array, so
        /// readers see no nulls. A default instance is still not valid info, and its empty
        /// ServerUrl is a prefix of any URL.
        /// </summary>
        public MapTileServerInfo()
        {
            ServerUrl = string.Empty;
            AuthToken = string.Empty;
            MapStyleHash = string.Empty;
            DataSetNames = new string[0];
            ServerVersion = string.Empty;
            DayMapStyleVersion = string.Empty;
            NightMapStyleVersion = string.Empty;
            SatelliteMapStyleVersion = string.Empty;
            TrafficSupplement = string.Empty;
            NightModeTrafficSupplement = string.Empty;
            TrafficSupplementGuidance = string.Empty;
            NightModeTrafficSupplementGuidance = string.Empty;
            SpeedLimitsSupplement = string.Empty;
        }

        /// <summary>
        /// The body sets nothing, so any property the base constructor does not fill from the JSON
        /// stays null.
        /// </summary>
        public MapTileServerInfo(string json) : base(json)
        {
        }

        /// <summary>
        /// Parameters follow a different order from the property declarations, with
        /// speedLimitsSupplement last. The dataSetNames array is stored by reference, not copied,
        /// and null arguments stay null.
        /// </summary>
        public MapTileServerInfo(string serverUrl, string authToken, string mapStyleHash, string[] dataSetNames, string serverVersion,
            string dayMapStyleVersion, string nightMapStyleVersion, string satelliteMapStyleVersion, string trafficSupplement,
            string nightModeTrafficSupplement, string trafficSupplementGuidance, string nightModeTrafficSupplementGuidance, string speedLimitsSupplement)
        {
            ServerUrl = serverUrl;
            AuthToken = authToken;
            MapStyleHash = mapStyleHash;
            DataSetNames = dataSetNames;
            ServerVersion = serverVersion;
            DayMapStyleVersion = dayMapStyleVersion;
            NightMapStyleVersion = nightMapStyleVersion;
            SatelliteMapStyleVersion = satelliteMapStyleVersion;
            TrafficSupplement = trafficSupplement;
            NightModeTrafficSupplement = nightModeTrafficSupplement;
            TrafficSupplementGuidance = trafficSupplementGuidance;
            NightModeTrafficSupplementGuidance = nightModeTrafficSupplementGuidance;
            SpeedLimitsSupplement = speedLimitsSupplement;
        }
    }
}
