using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// One step of the guidance: a direction of the route as the navigator prepares it (its spoken
    /// text, turn icon, the route points since the previous step and the links they run on).
    /// </summary>
    public class NavDirection : INavDirection
    {
        public NavDirection(Country country, string street, string headingString, string instructions,
            DistanceValue distance, TimeSpan duration, TimeSpan time, bool isArrival, bool isDeparture, LatLon location,
            string turnType, string highwayNumber, string primaryName, string navMovementName,
            string navMovementNameLongSegment, LatLon[] points, List<NavRouteSectionLink> routeSectionLinks)
        {
            Country = country;
            Street = street;
            HeadingString = headingString ?? string.Empty;
            Instructions = instructions;
            Distance = distance;
            Duration = duration;
            Time = time;
            IsArrival = isArrival;
            IsDeparture = isDeparture;
            Location = location;
            TurnType = turnType;
            HighwayNumber = highwayNumber;
            PrimaryName = primaryName;
            NavMovementName = navMovementName;
            NavMovementNameLongSegment = navMovementNameLongSegment;
            Points = points;
            RouteSectionLinks = routeSectionLinks;
        }

        public Country Country { get; }

        public string Street { get; }

        public string HeadingString { get; }

        public string Instructions { get; set; }

        public DistanceValue Distance { get; }

        public TimeSpan Duration { get; }

        public TimeSpan Time { get; }

        public bool IsArrival { get; }

        public bool IsDeparture { get; }

        public LatLon Location { get; }

        /// <summary>The turn icon's image id.</summary>
        public string TurnType { get; }

        public string HighwayNumber { get; }

        public string PrimaryName { get; }

        /// <summary>The text spoken and shown for the step.</summary>
        public string NavMovementName { get; set; }

        /// <summary>The text for the step when it ends a long segment ("continue on..., then...").</summary>
        public string NavMovementNameLongSegment { get; }

        /// <summary>The route points from the previous step to this one.</summary>
        public LatLon[] Points { get; }

        public List<NavRouteSectionLink> RouteSectionLinks { get; }

        /// <summary>The GeoBase direction behind the step; null for a turn the navigator inserted.</summary>
        public Direction Direction { get; set; }

        public int DirectionPointIndex { get; set; }

        public int OriginalDirectionPointIndex { get; set; }

        public string ExitNumber { get; set; }

        public RoadConstraints RoadConstraints { get; } = new RoadConstraints();
    }
}
