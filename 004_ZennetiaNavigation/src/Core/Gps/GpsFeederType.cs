/*
 * GPS source kinds: a device GPS, TCP or UDP network feeds, or a file; Description strings tag
 * each one.
 */
using System.ComponentModel;

namespace Zennetia.Navigation.Core.Gps
{
    public enum GpsFeederType
    {
        [Description("type/gps_feed/gps")]
        Gps,
        [Description("type/gps_feed/tcp_gps")]
        TcpGps,
        [Description("type/gps_feed/udp_gps")]
        UdpGps,
        [Description("type/gps_feed/file_gps")]
        FileGps
    }
}
