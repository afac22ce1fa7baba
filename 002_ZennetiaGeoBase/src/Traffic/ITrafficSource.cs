using System;

namespace Zennetia.GeoBase.Traffic
{
    /// <summary>
    ///  Interface for traffic source providers that can lookup links one by one.
    /// </summary>
    public interface ILinkTrafficSource : IGenericTrafficSource
    {
        TrafficInfo GetTrafficInfo(ulong linkId, TrafficDirectionType direction, DateTime time);
        /// <summary>
        /// Without a timezone, the time is interpreted in a way the implementation decides.
        /// </summary>
        TrafficInfo GetTrafficInfo(ulong linkId, TrafficDirectionType direction, DateTime time, Zennetia.GeoBase.TimeZone timezone);

        DateTime CreatedTime { get; }
    }

    /// <summary>
    ///  Interface for traffic source providers that can lookup TMCs one by one.
    /// </summary>
    public interface ITrafficSource : IGenericTrafficSource
    {
        TrafficInfo GetTrafficInfo(string tmc, DateTime time);
        TrafficInfo GetTrafficInfo(string tmc, DateTime time, Zennetia.GeoBase.TimeZone timezone);

        DateTime CreatedTime { get; }
    }
}
