/*
 * Accepts an IDataTask to watch through a single WatchTask call.
 */
namespace Zennetia.Navigation.Mapping
{
    public interface IDataTaskMonitor
    {
        void WatchTask(IDataTask task);
    }
}
