using System;
using System.Threading;
using Zennetia.Navigation.Event;

namespace Zennetia.Navigation.Hos
{
    /// <summary>
    /// Takes the HOS data posted on the event bus while it runs, and reports it unavailable once
    /// none has come for ExpiredThreshold seconds (checked every ExpirationWatchInterval seconds).
    /// </summary>
    public class HosMonitor : IHosMonitor
    {
        readonly IEventBus _eventBus;
        Timer _expirationWatch;
        DateTime _received;
        bool _expired;

        public event Action<HosData> OnHosChanged;
        public event Action OnHosUnavailable;

        public HosMonitor(IEventBus eventBus, int expirationWatchInterval, int expiredThreshold)
        {
            _eventBus = eventBus;
            ExpirationWatchInterval = expirationWatchInterval;
            ExpiredThreshold = expiredThreshold;
        }

        public HosData HosData { get; set; }

        public int ExpirationWatchInterval { get; set; }

        public int ExpiredThreshold { get; set; }

        public bool IsRunning => _expirationWatch != null;

        public string MessageKey { get; set; }

        public void Start()
        {
            // A second Start neither registers twice nor adds a timer.
            if (IsRunning) return;
            // The silence is counted from Start, so receiving no data at all is reported as
            // unavailable too.
            _received = DateTime.UtcNow;
            _eventBus.Register(this);
            var interval = TimeSpan.FromSeconds(ExpirationWatchInterval);
            // The first check comes after one interval. Checks run on a thread-pool thread, so
            // OnHosUnavailable is raised off the UI thread.
            _expirationWatch = new Timer(_ => CheckExpired(), null, interval, interval);
        }

        public void Stop()
        {
            _eventBus.Unregister(this);
            _expirationWatch?.Dispose();
            // Clearing the timer makes IsRunning false, so Start can run again.
            _expirationWatch = null;
        }

        [Handle]
        public void Handle(HosData hosData)
        {
            _received = DateTime.UtcNow;
            _expired = false;
            HosData = hosData;
            OnHosChanged?.Invoke(hosData);
        }

        void CheckExpired()
        {
            // Reported once per silence: _expired blocks repeats until data arrives. With interval
            // 10 and threshold 60, the report comes 60 to 70 seconds after the last data.
            if (_expired || DateTime.UtcNow - _received < TimeSpan.FromSeconds(ExpiredThreshold)) return;
            _expired = true;
            HosData = null;
            OnHosUnavailable?.Invoke();
        }
    }
}
