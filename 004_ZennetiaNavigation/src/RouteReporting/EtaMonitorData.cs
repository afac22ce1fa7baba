/*
 * Immutable pair of the remaining ETA duration and distance, in radians, read from navigation
 * status.
 */
using System;

namespace Zennetia.Navigation.RouteReporting
{
    public class EtaMonitorData
    {
        public double EtaDistanceRadians { get; private set; }
        public TimeSpan EtaDuration { get; private set; }

        /// <summary>
        /// The duration argument comes before the distance, which is the reverse of the property
        /// order.
        /// </summary>
        public EtaMonitorData(TimeSpan etaDuration, double etaDistanceRadians)
        {
            EtaDuration = etaDuration;
            EtaDistanceRadians = etaDistanceRadians;
        }
    }
}
