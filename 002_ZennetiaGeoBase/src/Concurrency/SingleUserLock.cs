/*
 * Grants use to one holder at a time without blocking: Get tries the monitor and throws a new T if
 * it is held elsewhere. Disposing the returned object clears IsLocked and exits the monitor, so it
 * must happen on the thread that called Get.
 */
using System;
using System.Threading;

namespace Zennetia.GeoBase.Concurrency
{
    internal class SingleUserLock<T> where T: Exception, new()
    {
        private bool _isLocked = false;
        public bool IsLocked
        {
            get
            {
                // The barrier keeps other threads from reading a stale flag.
                Thread.MemoryBarrier();
                return _isLocked;
            }
            private set
            {
                _isLocked = value;
            }
        }

        public IDisposable Get()
        {
            if (Monitor.TryEnter(this))
            {
                IsLocked = true;

                return new Unlocker(() =>
                {
                    IsLocked = false;
                    Monitor.Exit(this);
                });
            }

            throw new T();
        }

        private class Unlocker : IDisposable
        {
            private Action _unlock;

            public Unlocker(Action unlock)
            {
                _unlock = unlock;
            }

            public void Dispose()
            {
                _unlock();
            }
        }
    }
}
