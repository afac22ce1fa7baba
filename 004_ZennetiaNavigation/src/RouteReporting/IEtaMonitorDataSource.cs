/*
 * Gives ETA monitor data as an Option, which is empty when no data is available.
 */
using Zennetia.Navigation.NavMon.CommsRequests;
using LanguageExt;

namespace Zennetia.Navigation.RouteReporting
{
    public interface IEtaMonitorDataSource
    {
        Option<EtaMonitorData> GetEtaMonitorData();
    }
}
