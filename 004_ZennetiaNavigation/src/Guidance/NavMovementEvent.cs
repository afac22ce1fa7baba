using System;
using System.Collections.Immutable;
using System.Linq;
using Zennetia.GeoBase;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// An upcoming step as the guidance shows it: its direction, the road, and how far and how long
    /// it still is away.
    /// </summary>
    public class NavMovementEvent : INavMovementEvent
    {
        public NavMovementEvent(NavDirection direction, double remainingDistanceInRadians, TimeSpan remainingTime)
        {
            Direction = direction;
            Road = direction?.Street;
            RemainingDistanceInRadians = remainingDistanceInRadians;
            RemainingTime = remainingTime;
        }

        public string Road { get; set; }

        public NavDirection Direction { get; set; }

        public double RemainingDistanceInRadians { get; set; }

        public TimeSpan RemainingTime { get; set; }

        public double GetRemainingDistance(DistanceUnit unit)
        {
            return MathUtil.DistToUnits(RemainingDistanceInRadians, unit);
        }

        public LatLon[] RouteSectionPoints => Direction?.Points ?? new LatLon[0];

        public ImmutableList<NavRouteSectionLink> CurrentEventRouteSectionLinks =>
            Direction?.RouteSectionLinks?.ToImmutableList() ?? ImmutableList<NavRouteSectionLink>.Empty;

        /// <summary>The step's link whose span lies nearest the position.</summary>
        public NavRouteSectionLink FindRouteSectionLink(LatLon position)
        {
            return CurrentEventRouteSectionLinks
                .OrderBy(link => MathUtil.QuickDistanceFromPointToLine(position, link.Start, link.End, DistanceUnit.METERS, out _))
                .FirstOrDefault();
        }
    }

    /// <summary>The step the vehicle drives towards and the one after it.</summary>
    public class NavMovementList
    {
        public NavMovementList(INavMovementEvent currentMovementEvent, INavMovementEvent nextMovementEvent)
        {
            CurrentMovementEvent = currentMovementEvent;
            NextMovementEvent = nextMovementEvent;
        }

        public INavMovementEvent CurrentMovementEvent { get; }

        public INavMovementEvent NextMovementEvent { get; }
    }
}
