/*
 * Severities numbered 0 to 2; Warning is zero and the default.
 */
namespace Zennetia.Navigation.Logging
{
    public enum LogSeverity
    {
        Warning,

        Error,

        Critical
    }
}
