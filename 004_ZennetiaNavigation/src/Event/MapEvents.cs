namespace Zennetia.Navigation.Event
{
    /// <summary>The driver did something on the map (a tap...), for the activity trackers.</summary>
    public class MapActivity
    {
        public MapActivity(string activity)
        {
            Activity = activity;
        }

        public string Activity { get; }
    }

    /// <summary>The driver tapped the compass.</summary>
    public class CompassClicked
    {
    }

    /// <summary>Whether the map data the route needs (at the start and at the destination) is on the device.</summary>
    public class RequiredMapAvailableForOnboard
    {
        public RequiredMapAvailableForOnboard(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }

        public bool IsAvailable { get; }
    }
}
