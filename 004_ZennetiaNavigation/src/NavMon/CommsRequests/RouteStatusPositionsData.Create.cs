using System;
using System.Linq;
using Zennetia.Navigation.RouteReporting;

namespace Zennetia.Navigation.NavMon.CommsRequests
{
    public partial class RouteStatusPositionsData
    {
        /// <summary>The batch of a job's positions as reported at reportTimeUtc.</summary>
        public static RouteStatusPositionsData CreateWithDefaults(string jobId, DateTime reportTimeUtc, LocationMonitorData[] positions,
            IRoutePositionEncoder positionEncoder, IPlatform platform)
        {
            // Each array is taken from positions in the same order, so entry i of every array
            // belongs to the i-th encoded point. A null positions array throws before anything is
            // built.
            return new RouteStatusPositionsData
            {
                JobId = jobId,
                ReportTimeUtc = reportTimeUtc,
                EncodedPositions = positionEncoder.EncodePoints(positions.Select(p => p.Location).ToList()),
                Headings = positions.Select(p => p.Heading).ToArray(),
                SpeedsKmh = positions.Select(p => p.SpeedKmh).ToArray(),
                OnRoute = positions.Select(p => p.IsOnRoute).ToArray(),
                OnRoad = positions.Select(p => p.IsOnRoad).ToArray(),
            };
        }
    }
}
