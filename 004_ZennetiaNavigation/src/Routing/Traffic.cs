using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using LanguageExt;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Traffic;
using Zennetia.Navigation.HereApi;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Types;
using static LanguageExt.Prelude;
using TrafficClass = Zennetia.GeoBase.Traffic.Traffic;
using RoutingSettings = Zennetia.Navigation.Settings.RouteSettingsData;

namespace Zennetia.Navigation.Routing
{
    /// <summary>The route settings in force (the preferences').</summary>
    public class RoutingSettingsService : IRoutingSettingsService
    {
        readonly IPreferenceService _preferences;

        public RoutingSettingsService(IPreferenceService preferences)
        {
            _preferences = preferences;
        }

        public RoutingSettings GetRoutingSettings() => RouteSettingsData.From(_preferences);
    }

    /// <summary>Traffic counts as the settings say; live traffic only while it is not switched off for the app.</summary>
    public class RoutingStrategyInfoFactory : IRoutingStrategyInfoFactory
    {
        readonly IPreferenceService _preferences;

        public RoutingStrategyInfoFactory(IPreferenceService preferences)
        {
            _preferences = preferences;
        }

        /// <summary>
        /// Live traffic needs the route setting and LiveTrafficForceDisable being false; the
        /// force-disable always wins over the setting.
        /// </summary>
        public RoutingStrategyInfo CreateRouteStrategy(double distanceInKm, RoutingSettings routingSettings) =>
            new RoutingStrategyInfo(routingSettings.RouteUseHistoricTrafficData,
                routingSettings.RouteUseLiveTrafficData && !_preferences.LiveTrafficForceDisable);
    }

    /// <summary>HERE's real-time traffic (TrafficML) read as GeoBase traffic sources.</summary>
    public class LiveTrafficSourceFactory : ILiveTrafficSourceFactory
    {
        public ITrafficSource[] CreateTrafficSource(string xmlData)
        {
            // Empty or whitespace-only data gives no sources instead of a failure in the XML
            // reader.
            if (string.IsNullOrWhiteSpace(xmlData)) return new ITrafficSource[0];
            return new ITrafficSource[] { new HERERealTimeTrafficSource(XmlReader.Create(new StringReader(xmlData))) };
        }
    }

    /// <summary>The live traffic around the vehicle, fetched from HERE (within the radius).</summary>
    public class LiveTrafficProvider : ITrafficProvider
    {
        /// <summary>
        /// In metres, 50 km around the vehicle, passed unchanged to the HERE request.
        /// </summary>
        public const double RadiusMeters = 50000;

        readonly IHereApi _hereApi;
        readonly ILiveTrafficSourceFactory _sourceFactory;
        readonly ILocationSource _location;

        public LiveTrafficProvider(IHereApi hereApi, ILiveTrafficSourceFactory sourceFactory, ILocationSource location)
        {
            _hereApi = hereApi;
            _sourceFactory = sourceFactory;
            _location = location;
        }

        /// <summary>
        /// GetLiveTrafficData returns its data synchronously, so the request runs on the thread
        /// pool.
        /// </summary>
        public Task<ITrafficSource[]> GetTrafficSources() => Task.Run(() =>
        {
            var where = _location.Location;
            // Without a valid location nothing is fetched; an empty array, not null, keeps the
            // caller's AddRange working.
            return where.IsValid ? _sourceFactory.CreateTrafficSource(_hereApi.GetLiveTrafficData(where.Lat, where.Lon, RadiusMeters)) : new ITrafficSource[0];
        });
    }

    /// <summary>
    /// The traffic a route is calculated with: the live sources (and the historical ones) asked
    /// for, each that can't be had left out.
    /// </summary>
    public class AggregateTrafficProvider : IAggregateTrafficProvider
    {
        readonly ITrafficProvider _live;
        readonly ITrafficProvider _historical;

        public AggregateTrafficProvider(ITrafficProvider live, ITrafficProvider historical)
        {
            _live = live;
            _historical = historical;
        }

        public bool ShouldUseHistoricalTrafficData { get; set; }

        public bool ShouldUseLiveTrafficData { get; set; }

        public async Task<ITrafficSource[]> CollectAllTrafficSources(DateTime routeStartTime)
        {
            // Live is asked first, then historical, so live sources come first in the result; a
            // provider not wanted is null and skipped.
            var providers = new[] { ShouldUseLiveTrafficData ? _live : null, ShouldUseHistoricalTrafficData ? _historical : null };
            var sources = new System.Collections.Generic.List<ITrafficSource>();
            foreach (var provider in providers.Where(p => p != null))
            {
                try
                {
                    // ConfigureAwait(false) matters: TrafficFactory blocks on .Result, and
                    // resuming on a captured UI context could deadlock there.
                    sources.AddRange(await provider.GetTrafficSources().ConfigureAwait(false));
                }
                catch (Exception e)
                {
                    // A failing provider is logged and dropped so the other can still contribute;
                    // the result may be empty.
                    Logger.LogException(e, LogSeverity.Warning, "A traffic source can't be had.");
                }
            }
            return sources.ToArray();
        }
    }

    /// <summary>The traffic of the sources the route's strategy info asks for; none when there are none (or GeoBase refuses it).</summary>
    public class TrafficFactory : ITrafficFactory
    {
        public Option<TrafficClass> GetTraffic(IAggregateTrafficProvider trafficProvider, RoutingStrategyInfo routingInfo, DateTime routeStartTime)
        {
            // The provider reads these flags inside CollectAllTrafficSources, so they must be set
            // before that call.
            trafficProvider.ShouldUseLiveTrafficData = routingInfo.UseLiveTraffic;
            trafficProvider.ShouldUseHistoricalTrafficData = routingInfo.UseHistoricTraffic;
            var sources = trafficProvider.CollectAllTrafficSources(routeStartTime).Result;
            // No sources means routing without traffic (None), not a Traffic object made from
            // nothing.
            if (sources.Length == 0) return None;
            try
            {
                // The cast throws if a source is not an IGenericTrafficSource; that and any
                // failure of the GeoBase constructor fall back to None.
                return Some(new TrafficClass(sources.Cast<IGenericTrafficSource>().ToArray()));
            }
            catch (Exception e)
            {
                Logger.LogException(e, LogSeverity.Warning, "The traffic is not used.");
                return None;
            }
        }
    }
}
