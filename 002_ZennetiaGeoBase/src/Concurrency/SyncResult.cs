/*
 * An IAsyncResult that is finished when built: the wait handle starts signaled, both completion
 * flags always return true, and the callback runs before the constructor returns.
 */
using System;
using System.Threading;

namespace Zennetia.GeoBase.Concurrency
{
    public class SyncResult<T> : IAsyncResult
    {
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get; private set; }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
        public T Result { get; private set; }

        public SyncResult(AsyncCallback callback, object state, T result)
        {
            AsyncState = state;
            AsyncWaitHandle = new ManualResetEvent(true);

            Result = result;
            // Runs on the constructing thread after every property is set.
            if (callback != null)
                callback(this);
        }
    }
}
