/*
 * Returns a log tail as a string and takes a sendLogs flag.
 */
namespace Zennetia.Navigation.Feedback
{
    public interface ILogFetcher
    {
        string TailLog(bool sendLogs);
    }
}
