using Zennetia.Navigation.Settings;

namespace Zennetia.Navigation.Core.Gps
{
    /// <summary>Where the app takes its positions from, as the location settings set it.</summary>
    public class LocationServiceConfig
    {
        public GpsFeederType GpsFeeder { get; private set; }

        /// <summary>The vehicle stays at the simulated location (route planning).</summary>
        public bool IsPlanningModeEnabled { get; private set; }

        public bool IsOorTestModeEnabled { get; private set; }

        public string IpAddress { get; private set; }

        public int Port { get; private set; }

        public string Filename { get; private set; }

        public string SimulatedLocation { get; private set; }

        public int KalmanFilteredGpsUpdateFrequency { get; private set; }

        public static LocationServiceConfig FromSettings(IPreferenceService preferences)
        {
            // This is a snapshot: the values are read once, and later setting changes do not alter
            // it.
            return new LocationServiceConfig
            {
                GpsFeeder = preferences.GpsFeeder,
                IsPlanningModeEnabled = preferences.Get<bool>(Keys.GpsPlanningModeEnabled),
                IsOorTestModeEnabled = preferences.Get<bool>(Keys.GpsOorTestModeEnabled),
                IpAddress = preferences.Get<string>(Keys.GpsFeedIpAddress),
                Port = preferences.Get<int>(Keys.GpsFeedPortNumber),
                Filename = preferences.GpsFeedFilename,
                SimulatedLocation = preferences.SimulatedLocation,
                KalmanFilteredGpsUpdateFrequency = preferences.KalmanFilteredGpsUpdateFrequency,
            };
        }

        /// <summary>
        /// Every property is compared, strings by value, and null is never equal. A new property
        /// must be added here, or a change to it reads as no change.
        /// </summary>
        public bool IsEqual(LocationServiceConfig other)
        {
            return other != null && GpsFeeder == other.GpsFeeder && IsPlanningModeEnabled == other.IsPlanningModeEnabled
                   && IsOorTestModeEnabled == other.IsOorTestModeEnabled && IpAddress == other.IpAddress && Port == other.Port
                   && Filename == other.Filename && SimulatedLocation == other.SimulatedLocation
                   && KalmanFilteredGpsUpdateFrequency == other.KalmanFilteredGpsUpdateFrequency;
        }
    }

    /// <summary>The location settings changed: the location service takes its positions anew.</summary>
    public class GpsSettingsChanged
    {
        /// <summary>
        /// LocationService rebuilds from the preferences, not from Config.
        /// </summary>
        public GpsSettingsChanged(LocationServiceConfig config)
        {
            Config = config;
        }

        public LocationServiceConfig Config { get; }
    }
}
