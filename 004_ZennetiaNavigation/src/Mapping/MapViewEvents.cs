namespace Zennetia.Navigation.Mapping
{
    /// <summary>Time for the map view to update (its refresh timer).</summary>
    public class EvtUpdateMap
    {
    }

    /// <summary>The driver switched the traffic layer (and traffic in route calculation) on or off.</summary>
    public class EvtSetTrafficSupplementStatus
    {
        public EvtSetTrafficSupplementStatus(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; }
    }

    /// <summary>Whether the traffic layer shows free-flowing traffic as well.</summary>
    public class EvtTrafficStyle
    {
        public EvtTrafficStyle(bool shouldShowFastTraffic)
        {
            ShouldShowFastTraffic = shouldShowFastTraffic;
        }

        public bool ShouldShowFastTraffic { get; }
    }
}
