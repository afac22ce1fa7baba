namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Kind of manoeuvre in directions.
    /// </summary>
    public enum DirectionType
    {
        None,
        Turn,
        Bear,
        Sharp,
        RbExit,      // Roundabout exit
        FwExit,      // Freeway exit
        FwEnter,     // Freeway enter
        FwChange,    // Freeway change
        GetInLane,
        TakeFerry,
        DisembarkFerry,
        UTurn,
        Destination,
        Departure,
    }
}
