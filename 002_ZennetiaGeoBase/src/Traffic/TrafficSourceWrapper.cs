/*
 * Adapts an ITrafficSource to ManagedTrafficSourceWrapper by looking up each request item by its
 * first TMC code and time and writing the answer back as a speed in miles per hour. Items without
 * TMC codes are left unchanged.
 */
using System;

namespace Zennetia.GeoBase.Traffic
{
    internal class TrafficSourceWrapper : ManagedTrafficSourceWrapper
    {
        private readonly ITrafficSource source;

        public TrafficSourceWrapper(ITrafficSource innerSource)
        {
            this.source = innerSource;
        }

        protected override void GetTraffic(ITrafficRequest request)
        {
            foreach (var obj in request)
            {
                // Only the first code is queried, so an item with three codes is priced by the
                // first alone.
                if (obj.TMCs != null && obj.TMCs.Length > 0)
                {
                    TrafficInfo trafficInfo;
                    // The time zone overload is used only when the item carries one.
                    if (obj.TimeZone.HasValue)
                        trafficInfo = source.GetTrafficInfo(obj.TMCs[0], obj.Time, obj.TimeZone.Value);
                    else
                        trafficInfo = source.GetTrafficInfo(obj.TMCs[0], obj.Time);

                    obj.SetSpeed(trafficInfo.GetSpeed(SpeedUnit.MilesPerHour), SpeedUnit.MilesPerHour);
                }
            }
        }
    }
}
