using System.Collections.Generic;
using Newtonsoft.Json;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.RouteReporting.NavMon
{
    /// <summary>
    /// The driver's route feedback, sent to NavMon; what is added while stopped (or fails to go)
    /// waits and goes at the next start.
    /// </summary>
    public class RouteFeedback : IRouteFeedback
    {
        readonly INavMonServer _navMon;
        readonly List<RouteFeedbackData> _pending = new List<RouteFeedbackData>();
        bool _started;

        public RouteFeedback(INavMonServer navMon)
        {
            _navMon = navMon;
        }

        public void AddToPendingList(RouteFeedbackData routeFeedbackData)
        {
            // While stopped, the feedback only waits; Start sends it.
            lock (_pending) _pending.Add(routeFeedbackData);
            if (_started) SendPending();
        }

        void SendPending()
        {
            List<RouteFeedbackData> sending;
            lock (_pending)
            {
                // Copied and cleared under the lock, then sent outside it, so feedback added
                // meanwhile is neither lost nor sent twice.
                sending = new List<RouteFeedbackData>(_pending);
                _pending.Clear();
            }
            foreach (var feedback in sending)
            {
                _navMon.SendRouteFeedback((sender, e) =>
                {
                    // Anything failed, cancelled or not accepted goes back to pending, to go again
                    // at the next Start or the next feedback added while started.
                    if (e.Error == null && !e.Cancelled && e.Result != null && e.Result.Accepted) return;
                    Logger.Log($"Route feedback not taken, kept for later: {e.Error?.Message}");
                    lock (_pending) _pending.Add(feedback);
                }, JsonConvert.SerializeObject(feedback));
            }
        }

        public void Start()
        {
            _started = true;
            SendPending();
        }

        public void Stop() => _started = false;

        public bool IsStarted() => _started;
    }
}
