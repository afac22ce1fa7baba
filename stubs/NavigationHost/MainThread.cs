// Part of the console stand-in for the phone (see Program.cs): the UI thread. Work posted to it
// (Device.BeginInvokeOnMainThread, await continuations, timers) runs one item at a time on the
// thread that pumps it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Zennetia.NavigationHost
{
    public class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        int _threadId = -1;

        public bool IsCurrent => Thread.CurrentThread.ManagedThreadId == _threadId;

        /// <summary>Makes the calling thread the UI thread.</summary>
        public void Attach()
        {
            _threadId = Thread.CurrentThread.ManagedThreadId;
            SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) d(state);
            else
            {
                using (var done = new ManualResetEventSlim())
                {
                    _queue.Add(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
        }

        public void Invoke(Action action) => _queue.Add(action);

        /// <summary>
        /// Runs queued work until none arrives for the quiet period; a shown map redraws every
        /// 300 ms, so it stops after ten quiet periods at most.
        /// </summary>
        public void RunUntilIdle(TimeSpan quiet)
        {
            var deadline = DateTime.UtcNow + quiet * 10;
            while (DateTime.UtcNow < deadline && _queue.TryTake(out var action, quiet)) action();
        }
    }
}
