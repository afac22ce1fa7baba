using System;
using System.Threading.Tasks;
using Zennetia.GeoBase.Traffic;

namespace Zennetia.Navigation.Routing
{
    /// <summary>
    /// The two flags choose whether historical and live sources are used; collection is tied to the
    /// given route start time.
    /// </summary>
    public interface IAggregateTrafficProvider
    {
        /// <summary>
        /// Determines whether to try to use historical data.
        /// </summary>
        bool ShouldUseHistoricalTrafficData { get; set; }

        /// <summary>
        /// Determines whether to try to use live data.
        /// </summary>
        bool ShouldUseLiveTrafficData { get; set; }

        /// <summary>
        /// Collects all ITrafficSources in from all providers
        /// </summary>
        Task<ITrafficSource[]> CollectAllTrafficSources(DateTime routeStartTime);
    }
}
