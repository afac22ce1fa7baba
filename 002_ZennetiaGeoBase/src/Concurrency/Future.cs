/*
 * Computes a value at most once from a generator and lets callers wait for it either directly or
 * through IAsyncResult. BeginGet takes the generator under a lock; the caller that took it stores
 * the value or error and then signals the Deferred. EndGet waits on that signal, then rethrows the
 * stored error or returns the value.
 */
using System;

using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Concurrency
{
    internal class Future<T>
    {
        private bool _hasValue;
        private T _value;
        private Function<T> _generator;
        private Deferred _valueSet;
        private Exception _error;

        internal Future(Function<T> generator)
        {
            _generator = generator;
            _valueSet= new Deferred();
        }

        internal T Get()
        {
            return EndGet(BeginGet());
        }

        internal IAsyncResult BeginGet(AsyncCallback callback = null, object state = null)
        {
            // Once a value exists the generator has already run, so the wait finishes at once.
            if (_hasValue)
                return _valueSet.BeginWait(callback, state);

            Function<T> generator;
            // Nulling the generator inside the lock lets only one caller run it; concurrent
            // callers get null and just wait.
            lock (this)
            {
                generator = _generator;
                _generator = null;
            }

            if (generator != null)
            {
                // If the generator throws, the error is stored and Set is still called, so waiters
                // are released and see the same error.
                try
                {
                    _value = generator();
                    _hasValue = true;
                }
                catch (Exception e)
                {
                    _error = e;
                    _valueSet.Set();
                    // The running caller gets the error from BeginGet, while other waiters get it
                    // from EndGet.
                    throw;
                }

                _valueSet.Set();
            }

            return _valueSet.BeginWait(callback, state);
        }

        internal T EndGet(IAsyncResult result)
        {
            _valueSet.EndWait(result);

            if (_error != null)
                throw _error;

            return _value;
        }
    }
}
