using System;
using LanguageExt;

namespace Zennetia.Navigation.Util
{
    /// <summary>
    /// Both overloads wrap results in a LanguageExt Option, so callers must handle None instead of
    /// expecting a value.
    /// </summary>
    public interface IExecuteWithContext
    {
        /// <summary>
        ///     Executes the given function on the app context.
        ///     Returns the return value of the function.
        /// </summary>
        /// <param name="function">The function to run in this context</param>
        /// <typeparam name="T">The type being returned by the function</typeparam>
        /// <returns>Returns an Option&lt;T&gt; of the return value of the function.</returns>
        Option<T> Execute<T>(Func<Option<T>> function);

        /// <summary>
        ///     Executes the given action on the app context.
        /// </summary>
        /// <param name="action">The action to run in this context</param>
        /// <returns>Returns an Option&lt;Unit&gt;</returns>
        Option<Unit> Execute(Action action);
    }
}
