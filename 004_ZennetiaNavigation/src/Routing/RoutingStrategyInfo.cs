namespace Zennetia.Navigation.Routing
{
    /// <summary>Which traffic a route calculation takes into account.</summary>
    public class RoutingStrategyInfo
    {
        /// <summary>
        /// Both flags are fixed when the object is made; it never changes afterwards.
        /// </summary>
        public RoutingStrategyInfo(bool useHistoricTraffic, bool useLiveTraffic)
        {
            UseHistoricTraffic = useHistoricTraffic;
            UseLiveTraffic = useLiveTraffic;
        }

        public bool UseHistoricTraffic { get; }

        public bool UseLiveTraffic { get; }
    }
}
