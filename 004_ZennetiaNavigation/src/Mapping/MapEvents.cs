/*
 * Data-free marker events. MapResourceManager handles the cache-clear and simulated out-of-date
 * events and posts the refreshed one.
 */
namespace Zennetia.Navigation.Mapping
{
    public class EvtClearMapTileCache
    {
        public EvtClearMapTileCache()
        {
        }
    }

    public class EvtSimulateServerInfoOutOfDate
    {
        public EvtSimulateServerInfoOutOfDate()
        {
        }
    }

    public class EvtMapServerInfoRefreshed
    {
        public EvtMapServerInfoRefreshed()
        {
        }
    }
}
