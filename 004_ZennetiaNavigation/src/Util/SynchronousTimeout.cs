/*
 * Runs a function on the thread pool and blocks the caller for at most the timeout, throwing
 * TimeoutException if it has not finished; the tagged overload logs start, success and timeout
 * around the same call.
 */
using System;
using System.Threading.Tasks;
using Zennetia.Navigation.Logging.Extensions;

namespace Zennetia.Navigation.Util
{
    public class SynchronousTimeout : ISynchronousTimeout
    {
        public T ExecuteWithTimeout<T>(Func<T> operation, TimeSpan timeout, string instrumentationTag)
        {
            LoggingExtensions.Log($"'{instrumentationTag}' beginning.");
            try
            {
                var result = ExecuteWithTimeout(operation, timeout);
                LoggingExtensions.Log($"'{instrumentationTag}' successful!");
                return result;
            }
            catch (TimeoutException)
            {
                LoggingExtensions.Log($"'{instrumentationTag}' timed out!");
                throw;
            }
        }

        public T ExecuteWithTimeout<T>(Func<T> operation, TimeSpan timeout)
        {
            var task = WrapOperation(operation);
            // On timeout nothing cancels the task, so it keeps running. An exception from the
            // operation comes out of Wait or Result wrapped in AggregateException and is not
            // logged as a timeout.
            if (task.Wait(timeout) == false)
                throw new TimeoutException();
            return task.Result;
        }

        private Task<T> WrapOperation<T>(Func<T> operation)
        {
            return Task<T>.Run(operation);
        }
    }
}
