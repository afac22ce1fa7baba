using System.Collections.Generic;
using Zennetia.GeoBase.Internal;
using Stopwatch = System.Diagnostics.Stopwatch;
using Thread = System.Threading.Thread; // Needed due to conflicting declarations on Android

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// This interface is to be implemented by objects that can simulated GPS feeds.
    /// </summary>
    public interface ISimulatedGps : IGps
    {
        /// <summary>
        /// Enables the object to simulate movement along a specified path.
        /// </summary>
        /// <param name="path">The path along which the route should simulate.</param>
        void BeginNavigation(IEnumerable<LatLon> path);

        /// <summary>
        /// Causes a simulation to stop.
        /// </summary>
        void EndNavigation();
    }
}
