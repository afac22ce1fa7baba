/*
 * Builds an IGps either from individual settings (feeder type, mode flags, network address and
 * port, file name) or from a LocationServiceConfig; both forms take a default location.
 */
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Core.Gps
{
    public interface IGpsFactory
    {
        IGps CreateGps(
            GpsFeederType gpsFeederType,
            bool isPlanningModeEnabled,
            bool isOorTestModeEnabled,
            string ipAddress,
            int port,
            string filename,
            LatLon defaultLocation,
            IInvoker threadInvoker = null);

        IGps CreateGps(LocationServiceConfig locationServiceConfig, LatLon defaultLocation, IInvoker threadInvoker);
    }
}
