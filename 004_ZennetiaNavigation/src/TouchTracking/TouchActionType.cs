namespace TouchTracking
{
    // ENUMERATION FOR TOUCH ACTION
    public enum TouchActionType
    {
        /// <summary>
        /// Entered comes first, so it is zero and is the default value.
        /// </summary>
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }
}
