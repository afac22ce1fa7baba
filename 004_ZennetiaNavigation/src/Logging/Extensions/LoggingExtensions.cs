using System;

namespace Zennetia.Navigation.Logging.Extensions
{
    /// <summary>
    /// Short forms of the log calls: "text".Log(), LoggingExtensions.LogWarning(e, "text").
    /// </summary>
    public static class LoggingExtensions
    {
        public static void Log(this string message) => Logger.Log("{0}", message);

        public static void LogWarning(Exception exception, string description) =>
            Logger.LogException(exception, LogSeverity.Warning, description);
    }
}
