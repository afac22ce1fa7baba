/*
 * Reads the navigation manager's current status and reduces it to ETA data, turning a missing
 * status or any failure into None.
 */
using System;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Logging;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.RouteReporting
{
    public class EtaMonitorDataSource : IEtaMonitorDataSource
    {
        /// <summary>
        /// The factory is called on every request, so the manager is resolved each time and not
        /// captured once.
        /// </summary>
        private readonly Func<INavigationManager> _funcNavigationManager;

        public EtaMonitorDataSource(Func<INavigationManager> funcNavigationManager)
        {
            _funcNavigationManager = funcNavigationManager;
        }

        public LanguageExt.Option<EtaMonitorData> GetEtaMonitorData()
        {
            LanguageExt.Option<NavStatus> maybeNavStatus = None;

            // An exception from resolving the manager or reading NavStatus is logged as a warning,
            // and the method returns None.
            try
            {
                // Optional yields None when NavStatus is null.
                maybeNavStatus = Optional(_funcNavigationManager().NavStatus);
            }
            catch (Exception e)
            {
                Logger.LogException(e, LogSeverity.Warning, "[EtaMonitorDataSource] - Error fetching NavStatus.");
            }

            // Select maps Some status to its ETA time and distance, and None stays None.
            return maybeNavStatus.Select(navStatus => new EtaMonitorData(navStatus.EtaTime, navStatus.EtaDistanceRadians));
        }
    }
}
