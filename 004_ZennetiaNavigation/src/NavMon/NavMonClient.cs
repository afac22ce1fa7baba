using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.NavMon.CommsRequests;
using Zennetia.Navigation.RouteReporting;

namespace Zennetia.Navigation.NavMon
{
    /// <summary>
    /// The route-status calls to NavMon, as observables and tasks over the NavMon server's
    /// requests.
    /// </summary>
    public class NavMonClient : INavMonClient
    {
        readonly INavMonServer _server;
        readonly IPreferenceService _preferences;

        public NavMonClient(INavMonServer server, IPreferenceService preferences)
        {
            _server = server;
            _preferences = preferences;
        }

        public IObservable<RouteStatusConfigurationResponse> GetRouteStatusConfigurationAsync()
        {
            // Each subscription starts its own request, and disposing the subscription cancels it.
            return Observable.Create<RouteStatusConfigurationResponse>(observer =>
            {
                var request = _server.GetRouteStatusConfiguration((sender, e) =>
                {
                    // A cancelled request completes without a value, so subscribers see an empty
                    // sequence. An error ends the sequence with OnError.
                    if (e.Error != null) observer.OnError(e.Error);
                    else if (!e.Cancelled) observer.OnNext(e.Result);
                    observer.OnCompleted();
                });
                return Disposable.Create(request.Cancel);
            });
        }

        public IObservable<SendRouteResult> SendRouteAsync(RouteGeometryData data)
        {
            return Observable.Create<SendRouteResult>(observer =>
            {
                var request = _server.SendRouteInfo((sender, e) =>
                {
                    // Errors and cancellation are folded into the result, so this always emits
                    // exactly one value. e.Result is read only when there was no error and no
                    // cancellation.
                    observer.OnNext(new SendRouteResult(e.Error == null && !e.Cancelled && e.Result.Accepted, e.Error));
                    observer.OnCompleted();
                }, JsonConvert.SerializeObject(data));
                return Disposable.Create(request.Cancel);
            });
        }

        public Task<SendEtaResult> SendEta(RouteStatusEtaData etaData)
        {
            var result = new TaskCompletionSource<SendEtaResult>();
            // The task never faults or cancels. It completes only when the server calls back, and
            // TrySetResult ignores any second callback.
            _server.SendRouteStatusEtaUpdate((sender, e) =>
                result.TrySetResult(new SendEtaResult(e.Error == null && !e.Cancelled && e.Result.Accepted, e.Error)), etaData);
            return result.Task;
        }

        public Task<SendPositionsResult> SendPositions(RouteStatusPositionsData positionsData)
        {
            var result = new TaskCompletionSource<SendPositionsResult>();
            _server.SendRouteStatusPositionsUpdate((sender, e) =>
                result.TrySetResult(new SendPositionsResult(e.Error == null && !e.Cancelled && e.Result.Accepted > 0, e.Error)), positionsData);
            return result.Task;
        }

        /// <summary>Positions go to the fleet platform (not to Glympse).</summary>
        public void TurnOnPlatformPositionUpdates()
        {
            _preferences.RouteStatusPositionsUpdateTarget = PositionsUpdateTarget.Platform;
        }
    }
}
