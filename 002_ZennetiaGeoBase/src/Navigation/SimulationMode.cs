using System;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Controls how a simulated GPS advances.
    /// </summary>
    [Flags]
    public enum SimulationMode
    {
        /// <summary>
        /// Zero means no flag is set, so the simulation advances only when driven by the caller.
        /// </summary>
        Manual = 0,
        TickAutomatically = 1,
        FollowNavigation = 2,
        /// <summary>
        /// Both flags together. Test for each bit with HasFlag and not by equality.
        /// </summary>
        Automatic = TickAutomatically | FollowNavigation,
    }
}
