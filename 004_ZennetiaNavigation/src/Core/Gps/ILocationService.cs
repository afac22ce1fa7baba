/*
 * Location source that holds a settable IGps with a GpsSourceChanged event, and exposes the last
 * known location and last valid heading. It also controls simulation speed and time multipliers, a
 * simulated path, and Kalman-filtered update pausing and frequency. It covers suspension and
 * navigation status as well.
 */
using System;

using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.Navigation.Types;

namespace Zennetia.Navigation.Core.Gps
{
    public interface ILocationService : ILocationSource, IDisposable
    {
        event Action<IGps> GpsSourceChanged;

        IGps Gps { get; set; }
        LatLon LastKnownLocation { get; }
        double LastValidHeading { get; }
        double SimulationSpeedMultiplier { get; set; }
        double SimulationTimeMultiplier { get; set; }
        /// <summary>
        /// Speed is given with an explicit unit, so callers pass the SpeedUnit of the value rather
        /// than converting it first.
        /// </summary>
        void SetSpeed(double speed, SpeedUnit speedUnit);

        bool IsKalmanFilteredGpsUpdateEnabled { get; }
        void OnPreferenceChanged(string key);
        void PauseUpdateKalmanFilteredGps();
        void ResumeUpdateKalmanFilteredGps();
        void SetKalmanFilteredGpsUpdateFrequency(int gpsUpdateFrequency);
        void SetSimulatedGpsPath(LatLon[] path);
        void ClearSimulatedGpsPath();
        void SetupGpsFromPreferences();
        void SetupSimulatedLocation(string location);
        void Suspend();
        void Unsuspend();

        void SetNavigationStatus(bool isNavigating);
        void IncreaseSpeed();
        void DecreaseSpeed();
    }
}
