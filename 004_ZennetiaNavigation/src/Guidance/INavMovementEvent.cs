/*
 * Models one movement of a route: its road, direction, remaining distance and time, its section
 * points, and the immutable list of its section links.
 */
using System;
using System.Collections.Immutable;
using Zennetia.GeoBase;
using Zennetia.Navigation.Routing;

namespace Zennetia.Navigation.Guidance
{
    public interface INavMovementEvent
    {
        string Road { get; set; }

        NavDirection Direction { get; set; }

        /// <summary>
        /// Takes a DistanceUnit, whereas RemainingDistanceInRadians holds an angle.
        /// </summary>
        double GetRemainingDistance(DistanceUnit unit);

        double RemainingDistanceInRadians { get; set; }

        TimeSpan RemainingTime { get; set; }

        LatLon[] RouteSectionPoints { get; }


        ImmutableList<NavRouteSectionLink> CurrentEventRouteSectionLinks { get; }

        NavRouteSectionLink FindRouteSectionLink(LatLon position);
    }
}
