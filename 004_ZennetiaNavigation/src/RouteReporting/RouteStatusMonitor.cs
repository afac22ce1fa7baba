using System;
using Zennetia.Navigation.Abstractions;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.NavMon;
using Zennetia.Navigation.NavMon.CommsRequests;

namespace Zennetia.Navigation.RouteReporting
{
    /// <summary>
    /// Reports a job's route status to NavMon while it is driven: each ETA update of the ETA
    /// monitor and each batch of the location monitor is sent as it comes. Only when the
    /// preferences switch route-status reporting on.
    /// </summary>
    public class RouteStatusMonitor : IRouteStatusMonitor, IDisposable
    {
        readonly INavMonClient _client;
        readonly IEtaMonitor _etaMonitor;
        readonly ILocationMonitor _locationMonitor;
        readonly IPreferenceService _preferences;
        readonly TimeService _timeService;
        IDisposable _etaSubscription;
        IDisposable _positionsSubscription;

        public RouteStatusMonitor(INavMonClient client, IEtaMonitor etaMonitor, ILocationMonitor locationMonitor,
            IPreferenceService preferences, TimeService timeService)
        {
            _client = client;
            _etaMonitor = etaMonitor;
            _locationMonitor = locationMonitor;
            _preferences = preferences;
            _timeService = timeService;
        }

        public bool IsEnabled => _preferences.EnableRouteStatusReporting;

        /// <summary>Starts reporting the route of a job (when enabled).</summary>
        public void Start(string jobId)
        {
            Stop();
            if (!IsEnabled) return;
            Logger.Log($"Reporting the route status of job {jobId}.");
            _etaSubscription = _etaMonitor.Subscribe(eta => Report(_client.SendEta(eta), "ETA"));
            _positionsSubscription = _locationMonitor.Subscribe(positions => Report(_client.SendPositions(positions), "positions"));
            _etaMonitor.Start(new RouteStatusEtaData(jobId, _preferences.DriverId.ToString(), _timeService.UtcNow));
            _locationMonitor.Start(jobId);
        }

        public void Stop()
        {
            _etaSubscription?.Dispose();
            _positionsSubscription?.Dispose();
            _etaSubscription = _positionsSubscription = null;
            _etaMonitor.Stop();
            _locationMonitor.Stop();
        }

        public void Dispose() => Stop();

        static void Report<TResult>(System.Threading.Tasks.Task<TResult> sending, string what) where TResult : SendResult
        {
            sending.ContinueWith(t =>
            {
                if (!t.Result.Accepted) Logger.Log($"NavMon did not take the {what}: {t.Result.Error?.Message}");
            });
        }
    }
}
