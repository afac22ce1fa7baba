using System;
using Newtonsoft.Json;
using Zennetia.GeoBase;

namespace Zennetia.Navigation.NavMon.CommsRequests
{
    /// <summary>
    /// The route status NavMon keeps for a job: when the route started, what remains of it and
    /// when the vehicle is expected, as of the last update.
    /// </summary>
    public class RouteStatusEtaData
    {
        public RouteStatusEtaData(string jobId, string driverId, DateTime routeStartTimeUtc)
        {
            JobId = jobId;
            DriverId = driverId;
            RouteStartTimeUtc = routeStartTimeUtc;
        }

        [JsonProperty("jobId")]
        public string JobId { get; private set; }

        [JsonProperty("driverId")]
        public string DriverId { get; private set; }

        [JsonProperty("routeStartTime")]
        public DateTime RouteStartTimeUtc { get; private set; }

        [JsonProperty("remainingDistanceMeters")]
        public double RemainingDistanceMeters { get; private set; }

        [JsonProperty("remainingDurationSeconds")]
        public double RemainingDurationSeconds { get; private set; }

        [JsonProperty("eta")]
        public DateTime EtaUtc { get; private set; }

        [JsonProperty("updateTime")]
        public DateTime UpdateTimeUtc { get; private set; }

        /// <summary>
        /// The same route's status after an update: the remaining distance (radians of the earth's
        /// arc) and time as measured at updateTimeUtc, and the ETA they give.
        /// </summary>
        public RouteStatusEtaData WithNewDistanceAndDuration(double distanceRadians, TimeSpan duration, DateTime updateTimeUtc, IPlatform platform)
        {
            var next = (RouteStatusEtaData)MemberwiseClone();
            next.RemainingDistanceMeters = MathUtil.ConvertUnits(distanceRadians, DistanceUnit.RADIANS, DistanceUnit.METERS);
            next.RemainingDurationSeconds = duration.TotalSeconds;
            next.UpdateTimeUtc = updateTimeUtc;
            next.EtaUtc = updateTimeUtc + duration;
            return next;
        }
    }
}
