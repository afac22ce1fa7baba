namespace Zennetia.Navigation.RouteReporting
{
    /// <summary>
    /// Denotes the chosen target for the position updates while Glympse feature is enabled
    /// </summary>
    public enum PositionsUpdateTarget
    {
        /// <summary>
        /// Platform is value 0, the default target.
        /// </summary>
        Platform,
        Glympse
    }
}
