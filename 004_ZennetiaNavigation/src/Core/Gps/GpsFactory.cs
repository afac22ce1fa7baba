using System;
using System.Globalization;
using System.IO;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Core.Gps
{
    /// <summary>
    /// Makes the GPS the location settings ask for: the device's, a trace file replayed (a path,
    /// or a name in the app's storage), a TCP or UDP NMEA feed, or the fixed location of route
    /// planning.
    /// </summary>
    public class GpsFactory : IGpsFactory
    {
        readonly Func<IGps> _deviceGps;
        readonly Func<string> _storageFolder;

        public GpsFactory(Func<IGps> deviceGps, Func<string> storageFolder)
        {
            _deviceGps = deviceGps;
            _storageFolder = storageFolder;
        }

        public IGps CreateGps(GpsFeederType gpsFeederType, bool isPlanningModeEnabled, bool isOorTestModeEnabled, string ipAddress,
            int port, string filename, LatLon defaultLocation, IInvoker threadInvoker = null)
        {
            if (isPlanningModeEnabled) return new FixedLocationGps(() => defaultLocation);
            switch (gpsFeederType)
            {
                case GpsFeederType.FileGps:
                    var path = Path.IsPathRooted(filename) ? filename : Path.Combine(_storageFolder(), filename ?? string.Empty);
                    return NmeaFeedGps.FromFile(path);
                case GpsFeederType.TcpGps:
                    return NmeaFeedGps.FromTcp(ipAddress, port);
                case GpsFeederType.UdpGps:
                    return NmeaFeedGps.FromUdp(port);
                default:
                    return _deviceGps();
            }
        }

        public IGps CreateGps(LocationServiceConfig locationServiceConfig, LatLon defaultLocation, IInvoker threadInvoker)
        {
            var location = ParseLocation(locationServiceConfig.SimulatedLocation);
            return CreateGps(locationServiceConfig.GpsFeeder, locationServiceConfig.IsPlanningModeEnabled, locationServiceConfig.IsOorTestModeEnabled,
                locationServiceConfig.IpAddress, locationServiceConfig.Port, locationServiceConfig.Filename,
                location.IsValid ? location : defaultLocation, threadInvoker);
        }

        /// <summary>"lat, lon" as the location settings hold it; LatLon.Empty when it is not one.</summary>
        public static LatLon ParseLocation(string text)
        {
            var parts = (text ?? string.Empty).Split(',');
            return parts.Length == 2
                   && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                   && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lon)
                ? new LatLon(lat, lon) : LatLon.Empty;
        }
    }
}
