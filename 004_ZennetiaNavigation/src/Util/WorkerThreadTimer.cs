/*
 * Wraps a System.Timers.Timer behind IWorkerThreadTimer and raises its ticks again as the Elapsed
 * event while the timer is enabled. Stop, IsStarted, Dispose and the tick handler all lock on the
 * instance, so a tick cannot be raised partway through stopping or disposing. After Dispose the
 * inner timer is null.
 */
using System;
using System.Timers;
using Zennetia.Navigation.Fx;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Util
{
    public class WorkerThreadTimer : IWorkerThreadTimer
    {
        public WorkerThreadTimer()
        {
            _timer = new Timer();
            _timer.Elapsed += new ElapsedEventHandler(OnElapsed);
        }

        public void Start(TimeSpan interval)
        {
            try
            {
                // Errors such as a non-positive interval are logged as warnings instead of thrown.
                _timer.Interval = interval.TotalMilliseconds;
                _timer.Start();
            }
            catch (Exception e)
            {
                Logger.LogException(e, LogSeverity.Warning);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                _timer.Stop();
            }
        }

        public bool IsStarted()
        {
            lock (this)
            {
                // Returns false after Dispose, when the timer is null.
                return _timer != null && _timer.Enabled;
            }
        }

        public void SetInterval(TimeSpan timeSpan)
        {
            _timer.Interval = timeSpan.TotalMilliseconds;
        }

        public void Dispose()
        {
            lock (this)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        public event EventHandler Elapsed;

        protected virtual void OnElapsed(object sender, EventArgs e)
        {
            lock (this)
            {
                // A tick that was waiting on the lock while Stop ran is dropped here, because
                // Enabled is already false.
                if (_timer.Enabled)
                {
                    Elapsed?.Invoke(this, e);
                }
            }
        }

        private Timer _timer;
    }
}
