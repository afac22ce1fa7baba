namespace Zennetia.Navigation
{
    /// <summary>
    /// Day or night colours; Auto follows the daylight at the vehicle's position.
    /// </summary>
    public enum NightMode
    {
        Day,
        Night,
        Auto,
    }
}
