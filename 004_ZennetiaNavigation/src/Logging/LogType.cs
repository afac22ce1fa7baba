/*
 * Log categories; Default is an alias equal to Generic, which is zero.
 */
namespace Zennetia.Navigation.Logging
{
    public enum LogType
    {
        Generic = 0,
        NavMon = 1,
        Routing = 2,
        Automation = 3,
        Map = 4,
        Default = Generic
    }
}
