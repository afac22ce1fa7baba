namespace Zennetia.Navigation.Types
{
    /// <summary>
    /// Different states we may be in when deciding what data we have to kick off navigation.
    /// Hidden until we come to a decision.
    /// </summary>
    public enum NavStartPointState
    {
        /// <summary>
        /// CurrentGpsPoint is value 0, the default state.
        /// </summary>
        CurrentGpsPoint,
        OldGpsPoint,
        WaitingForGps
    }
}
