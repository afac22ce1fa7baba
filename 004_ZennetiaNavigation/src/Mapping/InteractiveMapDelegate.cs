namespace Zennetia.Navigation.Mapping
{
    /// <summary>
    /// Drives the interactive map view: its orientation and tilt.
    /// </summary>
    public partial class InteractiveMapDelegate
    {
        /// <summary>North up, or turning with the vehicle's heading.</summary>
        public enum MapOrientation
        {
            North,
            Vehicle,
        }
    }
}
