/*
 * Exposes the current speed limit and nearest road, with Pause and Resume controls.
 */
using Zennetia.GeoBase;

namespace Zennetia.Navigation.Guidance
{
    public interface IStreetAnalyzer
    {
        SpeedLimit SpeedLimit { get; }

        GeoCodeFull NearestRoad { get; }

        void Pause();

        void Resume();
    }
}
