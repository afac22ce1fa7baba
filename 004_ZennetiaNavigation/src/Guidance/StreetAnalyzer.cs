using System;
using Zennetia.GeoBase;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// The road at the vehicle's place (its nearest, by reverse geocoding) and the speed limit
    /// there, looked up for each place the vehicle reaches while not paused.
    /// </summary>
    public class StreetAnalyzer : IStreetAnalyzer
    {
        readonly IReverseGeoCoder _reverseGeoCoder;
        readonly Func<LatLon, SpeedLimit> _querySpeedLimit;
        bool _paused;

        public StreetAnalyzer(IReverseGeoCoder reverseGeoCoder, Func<LatLon, SpeedLimit> querySpeedLimit)
        {
            _reverseGeoCoder = reverseGeoCoder;
            _querySpeedLimit = querySpeedLimit;
        }

        public SpeedLimit SpeedLimit { get; private set; }

        public GeoCodeFull NearestRoad { get; private set; }

        public void Pause() => _paused = true;

        public void Resume() => _paused = false;

        /// <summary>Looks up the road and limit at the place; unknown (null) when they can't be had.</summary>
        public void Analyze(LatLon location)
        {
            if (_paused || !location.IsValid) return;
            NearestRoad = Lookup(() => _reverseGeoCoder.ReverseGeoCodeFull(location), "road", location);
            SpeedLimit = Lookup(() => _querySpeedLimit(location), "speed limit", location);
        }

        static T Lookup<T>(Func<T> lookup, string what, LatLon location) where T : class
        {
            try
            {
                return lookup();
            }
            catch (Exception e)
            {
                Logger.Log($"The {what} at {location} is not known: {e.Message}");
                return null;
            }
        }
    }
}
