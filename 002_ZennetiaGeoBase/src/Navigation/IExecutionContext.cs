using System;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Runs actions and functions in a particular context.
    /// </summary>
    public interface IExecutionContext
    {
        /// <summary>
        /// Runs the action in this context.
        /// </summary>
        void Execute(Action action);

        /// <summary>
        /// Runs the function in this context and returns its result.
        /// </summary>
        TResult Execute<TResult>(Func<TResult> function);
    }
}
