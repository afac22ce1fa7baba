using System;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Util
{
    /// <summary>
    /// Runs a function asynchronously or synchronously and then invokes the action provided.
    /// Used to abstract away Xamarin platform specific invocation methods.
    /// </summary>
    public interface IInvoker
    {
        /// <summary>
        /// Calls the given synchronous function and then invokes the action using 
        /// InvokeOnUiThread without waiting for the invocation to complete.
        /// </summary>
        /// <param name="action">The action that will be invoked after the synchronous function has completed</param>
        /// <param name="severity">
        /// Optional severity of log messages written when the action could not be invoked. Defaults to 
        /// <see cref="LogSeverity.Warning"/>
        /// </param>
        /// <param name="diagnosticMessage">If supplied, this value will be appended to any message logged if this invoker is unable to invoke the action.</param>
        void Run(Action action, LogSeverity severity = LogSeverity.Warning, string diagnosticMessage = null);

        /// <summary>
        /// Calls the given synchronous function and invokes the action using InvokeOnUiThread.
        /// Blocks until the action has been invoked.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        /// <param name="severity">
        /// Optional severity of log messages written when the action could not be invoked. Defaults to 
        /// <see cref="LogSeverity.Warning"/>
        /// </param>
        /// <param name="diagnosticMessage">If supplied, this value will be appended to any message logged if this invoker is unable to invoke the action.</param>
        void RunSync(Action action, LogSeverity severity = LogSeverity.Warning, string diagnosticMessage = null);
    }
}
