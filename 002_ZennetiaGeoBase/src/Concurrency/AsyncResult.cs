using System;
using System.Threading;

using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Concurrency
{
    /// <summary>AsyncResult is used to wrap a callback from Geobase into an asynchronous return value</summary>
    /// <typeparam name="T">The type of the return value</typeparam>
    public class AsyncResult<T> : IAsyncResult
        where T: class
    {
        /// <summary>
        /// Set together with the result under the lock; once true it never returns to false, so a
        /// second SetResult always throws.
        /// </summary>
        private bool m_isComplete = false;
        /// <summary>
        /// Result and Exception refuse to block until this is set, so a caller on the creating
        /// thread cannot wait forever on an operation that has not yet been started.
        /// </summary>
        private bool m_completedSynchronouslySet = false;
        private bool m_completedSynchronously;

        /// <summary>Gets the result of the asynchronous operation, blocking if not complete</summary>
        public T Result
        {
            get
            {
                lock (this)
                {
                    if (!m_completedSynchronouslySet)
                    {
                        throw new InvalidOperationException("Either EndSynchronous or SetResult" +
                                                            " must be called before the Result can be accessed.");
                    }
                }
                // Waiting happens outside the lock, because SetResult needs that lock to signal
                // the event.
                m_resultEvent.WaitOne(); // Block until we get a result
                lock (this)
                {
                    if (m_exception != null)
                    {
                        throw new AsyncException(m_exception);
                    }
                    return m_result;
                }
            }
        }

        /// <summary>Gets the exception of the asynchronous operation, blocking if not complete</summary>
        public Exception Exception
        {
            get
            {
                lock (this)
                {
                    if (!m_completedSynchronouslySet)
                    {
                        throw new InvalidOperationException("Either EndSynchronous or SetResult" +
                                                            " must be called before the Exception can be accessed.");
                    }
                }
                m_resultEvent.WaitOne(); // Block until we get a result
                lock (this)
                {
                    return m_exception;
                }
            }
        }

        private T m_result;
        private Exception m_exception;

        private ManualResetEvent m_resultEvent;
        private Thread m_thread;

        private object m_state;

        /// <summary>Creates a new AsyncResult</summary>
        /// <param name="callback">the callback to be notified when the AsyncResult is complete, may be null for synchronous results</param>
        /// <param name="state">the state object used with the callback</param>
        public AsyncResult(AsyncCallback callback, object state)
        {
            m_callback = callback;
            m_state = state;
            m_resultEvent = new ManualResetEvent(false);
            m_thread = Thread.CurrentThread;
        }

        /// <summary>Creates a new AsyncResult with a pre-determined success result</summary>
        /// <param name="callback">the callback to be notified when the AsyncResult is complete, may be null for synchronous results</param>
        /// <param name="state">the state object used with the callback</param>
        /// <param name="result">the result to be retured from Result</param>
        public AsyncResult(AsyncCallback callback, object state, T result) : this(callback, state)
        {
            SetResult(result);
            EndSynchronous();
        }

        /// <summary>Create a new instance of an AsyncResult and immediately execute the requested action asynchronously</summary>
        /// <remarks>EndSynchronous is called when the function returns, ensuring that callbacks are made after <paramref name="action"/> returns</remarks>
        /// <param name="callback">the callback to be notified when the AsyncResult is complete, may be null for synchronous results</param>
        /// <param name="state">the state object used with the callback</param>
        /// <param name="action">Delegate of the action to execute, the <see cref="AsyncResult%lt;T&gt;"/> will be passed in so that the return value can be set</param>
        public static AsyncResult<T> Begin(AsyncCallback callback, object state, AsyncActionDelegate action)
        {
            // The constructor records the current thread, so EndSynchronous in the finally block
            // below runs on the thread it expects.
            var result = new AsyncResult<T>(callback, state);

            try
            {
                action(result);
            }
            catch (Exception ex)
            {
                // When the action has already set a result or exception before throwing, that
                // outcome is kept and the exception only propagates.
                if (!result.IsCompleted)
                {
                    result.SetException(ex);
                }
                throw;
            }
            finally
            {
                // Runs on both the normal and the failing path; CompletedSynchronously is then
                // true exactly when the action finished before returning.
                result.EndSynchronous();
            }

            return result;
        }

        /// <summary>Marks that the method invoking the AsyncResult is about to return and all code <see cref="CompletedSynchronously"/> should happen now</summary>
        public void EndSynchronous()
        {
            lock (this)
            {
                if (!m_completedSynchronouslySet)
                {
                    // Only the creating thread may decide the synchronous flag; a completion from
                    // any other thread sets it to false inside SetResult instead.
                    if (Thread.CurrentThread != m_thread)
                    {
                        throw new InvalidOperationException("EndSynchronous must be called on the same thread that created the AsyncResult<T>.");
                    }

                    // Captured once; later completions on another thread see the flag as already
                    // set and leave it unchanged.
                    m_completedSynchronously = m_isComplete;
                    m_completedSynchronouslySet = true;
                }
            }
        }

        private AsyncCallback m_callback;

        /// <summary>Marks the asynchronous operation as complete and performs the callback specified upon construction</summary>
        /// <param name="result">>The return value of the operation represented by this instance</param>
        public void SetResult(T result)
        {
            AsyncCallback callback = null;
            lock (this)
            {

                if (m_isComplete)
                {
                    throw new InvalidOperationException("SetResult has already been called.");
                }
                m_isComplete = true;
                m_result = result;
                // The event is set before the callback runs, so a callback that reads Result
                // returns at once.
                m_resultEvent.Set();

                // On the creating thread before EndSynchronous, completion counts as synchronous;
                // on any other thread it counts as asynchronous.
                if (Thread.CurrentThread == m_thread)
                {
                    if (!m_completedSynchronouslySet)
                    {
                        EndSynchronous();
                    }
                }
                else
                {
                    m_completedSynchronously = false;
                    m_completedSynchronouslySet = true;
                }
                // The callback is taken out under the lock and cleared, so it runs at most once
                // and is invoked outside the lock.
                callback = m_callback;
                m_callback = null;
            }

            if (callback != null)
            {
                callback(this);

                // Prevent the garbage collector from taking our stuff while it's busy
                // waiting for a callback to finish.
                m_callback = null;
            }
        }

        /// <summary>Marks the asynchronous operation as complete with an Exception and performs the callback specified upon construction</summary>
        /// <param name="ex"><see cref="Exception"/> encountered while performing the asynchronous operation</param>
        public void SetException(Exception ex)
        {
            lock (this)
            {
                if (ex == null)
                {
                    throw new InvalidOperationException("SetException must not be called with null Exceptions.");
                }

                // Only the first exception is kept; later ones are dropped silently, not thrown.
                if (m_exception != null)
                {
                    // The instance already has an exception, accept no more
                    return;
                }
                // A result was already set without an exception, so this failure cannot be
                // recorded and goes to the caller instead.
                if (m_isComplete)
                {
                    // We're already done, just throw
                    throw new AsyncException(ex);
                }
                m_exception = ex;
            }
            // Completes with a null result, outside the lock so that the callback runs without it;
            // Result then throws an AsyncException wrapping the stored exception.
            SetResult(default(T));
        }

        #region IAsyncResult Implementation
        /// <summary>Returns the <see cref="AsyncState"/> that was passed to the constructor or received from <see cref="Begin"/></summary>
        public object AsyncState
        {
            get { return m_state; }
        }

        /// <summary>Returns a WaitHandle that is used to wait for an asynchronous operation to complete.</summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (this)
                {
                    return m_resultEvent;
                }
            }
        }

        /// <summary>Gets an indication of whether the asynchronous operation completed synchronously.</summary>
        public bool CompletedSynchronously
        {
            get
            {
                lock (this)
                {
                    return m_completedSynchronously;
                }
            }
        }

        /// <summary>Gets an indication whether the asynchronous operation has completed.</summary>
        public bool IsCompleted
        {
            get
            {
                lock (this)
                {
                    return m_isComplete;
                }
            }
        }
        #endregion IAsyncResult Implementation

        /// <summary> AsyncActionDelegate defines an Action which will be instigate for an AsyncResult. </summary>
        public delegate void AsyncActionDelegate(AsyncResult<T> result);
    }
}
