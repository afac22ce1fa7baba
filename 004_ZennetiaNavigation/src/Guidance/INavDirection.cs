/*
 * Describes one route direction: its distance, duration, heading text, instructions, location,
 * country and road constraints. Two flags mark the departure and arrival steps.
 */
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation.Guidance
{
    public interface INavDirection
    {
        DistanceValue Distance { get; }

        System.TimeSpan Duration { get; }

        string HeadingString { get; }

        string Instructions { get; }

        bool IsArrival { get; }

        bool IsDeparture { get; }

        LatLon Location { get; }

        Country Country { get; }

        RoadConstraints RoadConstraints { get; }
    }
}
