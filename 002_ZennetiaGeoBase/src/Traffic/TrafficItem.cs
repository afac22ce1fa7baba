/*
 * Interfaces for a batch traffic lookup: ITrafficRequest offers ITrafficItem entries both by index
 * and by enumeration, and each item names a link, direction and time and receives its result
 * through SetSpeed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Traffic
{
    public interface ITrafficItem
    {
        Street Street { get; }
        uint LinkNumber { get; }
        StreetLink StreetLink { get; }
        TrafficDirectionType Direction { get; }

        ulong LinkId { get; }
        DateTime Time { get; }
        /// <summary>
        /// Nullable, so an item may carry no time zone.
        /// </summary>
        Zennetia.GeoBase.TimeZone? TimeZone { get; }

        [Obsolete("TMC is not used, please use TMCs instead.")]
        string TMC { get; }
        string[] TMCs { get; }

        void SetSpeed(double speed, SpeedUnit units);
    }

    public interface ITrafficRequest : IEnumerable<ITrafficItem>
    {
        int Count { get; }
        ITrafficItem this[int idx] { get; }
    }
}
