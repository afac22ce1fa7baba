/*
 * Answers whether logging is enabled for a given string key.
 */
namespace Zennetia.Navigation.Logging
{
    public interface ILoggingPreferences
    {
        bool IsLogEnabled(string logKey);
    }
}
