/*
 * Adapts an ILinkTrafficSource to ManagedTrafficSourceWrapper by querying it once per request item
 * by link id, direction and time, then writing the answer back into that item as a speed in miles
 * per hour.
 */
using System;

namespace Zennetia.GeoBase.Traffic
{
    internal class LinkTrafficSourceWrapper : ManagedTrafficSourceWrapper
    {
        private readonly ILinkTrafficSource source;

        public LinkTrafficSourceWrapper(ILinkTrafficSource innerSource)
        {
            this.source = innerSource;
        }

        protected override void GetTraffic(ITrafficRequest request)
        {
            foreach (var obj in request)
            {
                TrafficInfo trafficInfo;
                // The time zone overload is used only when the item carries one.
                if (obj.TimeZone.HasValue)
                    trafficInfo = source.GetTrafficInfo(obj.LinkId, obj.Direction, obj.Time, obj.TimeZone.Value);
                else
                    trafficInfo = source.GetTrafficInfo(obj.LinkId, obj.Direction, obj.Time);

                obj.SetSpeed(trafficInfo.GetSpeed(SpeedUnit.MilesPerHour), SpeedUnit.MilesPerHour);
            }
        }
    }
}
