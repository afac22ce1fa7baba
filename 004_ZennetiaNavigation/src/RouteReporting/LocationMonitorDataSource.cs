using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Zennetia.Navigation.Guidance;

namespace Zennetia.Navigation.RouteReporting
{
    /// <summary>
    /// Turns navigator status events into LocationMonitorData. No handler is attached until the
    /// observable is subscribed.
    /// </summary>
    public class LocationMonitorDataSource : ILocationMonitorDataSource
    {
        private readonly Func<INavigationManager> _funcNavigationManager;

        /// <param name="funcNavigationManager">The <see cref="INavigationManager"/> used to obtain location updates.
        /// Since the navigation manager is destructed after navigation ends, we use this func to ensure we are always
        /// subscribed to a live INavigationManager. </param>
        public LocationMonitorDataSource(Func<INavigationManager> funcNavigationManager)
        {
            _funcNavigationManager = funcNavigationManager;
        }

        public IObservable<LocationMonitorData> GetLocationData()
        {
            // The manager func is called on each subscribe and unsubscribe, so a resubscription
            // attaches to whichever manager is current then.
            return Observable.FromEvent<NavigatorStatusEventArgs>(handler => _funcNavigationManager().NavStatusChanged += handler, 
                                                                  handler => _funcNavigationManager().NavStatusChanged -= handler)
                .Where(eventArgs => eventArgs.VehicleStatus != null)
                .Select(navStatusEventArgs => new LocationMonitorData(navStatusEventArgs));
        }
    }
}
