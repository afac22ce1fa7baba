using System;
using System.Threading;
using Zennetia.Navigation.Logging;
using Xamarin.Forms;

namespace Zennetia.Navigation.Util
{
    /// <summary>
    /// Runs actions on the UI thread through Xamarin.Forms' Device; a failing action is logged
    /// with the given severity instead of ending the app.
    /// </summary>
    public class MainThreadInvoker : IInvoker
    {
        public void Run(Action action, LogSeverity severity = LogSeverity.Warning, string diagnosticMessage = null)
        {
            // Returns at once. The action runs later on the UI thread, and any failure is only
            // logged, never reported to the caller.
            Device.BeginInvokeOnMainThread(() => Guarded(action, severity, diagnosticMessage));
        }

        public void RunSync(Action action, LogSeverity severity = LogSeverity.Warning, string diagnosticMessage = null)
        {
            // Already on the UI thread, the action runs inline. Queuing it and then waiting here
            // would block the very thread that must run it.
            if (!Device.IsInvokeRequired)
            {
                Guarded(action, severity, diagnosticMessage);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // finally releases the waiting caller even if the logging itself throws.
                    try { Guarded(action, severity, diagnosticMessage); }
                    finally { done.Set(); }
                });
                // The caller blocks until the action has run, and only then is the event disposed.
                done.Wait();
            }
        }

        static void Guarded(Action action, LogSeverity severity, string diagnosticMessage)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Logger.LogException(e, severity, diagnosticMessage);
            }
        }
    }
}
