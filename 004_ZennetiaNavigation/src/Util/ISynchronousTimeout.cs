using System;

namespace Zennetia.Navigation.Util
{
    /// <summary>
    /// ISynchronousTimeout is an interface for calling synchronous methods that should time out.
    /// </summary>
    public interface ISynchronousTimeout
    {
        /// <summary>
        /// Execute an operation on another thread, waiting for it to complete before the timeout.
        /// This will be interrupted if the operation takes too long to complete.
        /// </summary>
        /// <param name="operation">A synchronous operation that can run on a fork.</param>
        /// <param name="timeout">The amount of time to allow the task to perform.</param>
        /// <typeparam name="T">The type to return.</typeparam>
        /// <returns>Returns the value of the operation.</returns>
        /// <exception cref="Zennetia.Navigation.Exceptions.TimeoutException">
        /// The task couldn't complete within the allocated timeout.
        /// </exception>
        T ExecuteWithTimeout<T>(Func<T> operation, TimeSpan timeout);

        /// <summary>
        /// Execute an operation on another thread, waiting for it to complete before the timeout.
        /// This will be interrupted if the operation takes too long to complete.
        /// </summary>
        /// <param name="operation">A synchronous operation that can run on a fork.</param>
        /// <param name="timeout">The amount of time to allow the task to perform.</param>
        /// <param name="instrumentationTag">
        /// A tag which identifies the work this method is doing, so that you can track what,
        /// specifically, is timing out.
        /// </param>
        /// <typeparam name="T">The type to return.</typeparam>
        /// <returns>Returns the value of the operation.</returns>
        /// <exception cref="Zennetia.Navigation.Exceptions.TimeoutException">
        /// The task couldn't complete within the allocated timeout.
        /// </exception>
        T ExecuteWithTimeout<T>(Func<T> operation, TimeSpan timeout, string instrumentationTag);
    }
}
