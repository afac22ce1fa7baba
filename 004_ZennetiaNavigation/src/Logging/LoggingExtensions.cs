using System;

namespace Zennetia.Navigation.Logging
{
    public static class LoggingExtensions
    {
        /// <summary>Logs the exception with what was being done when it was thrown.</summary>
        public static void LogException(this Exception exception, LogSeverity severity, string description = null) =>
            Logger.LogException(exception, severity, description);
    }
}
