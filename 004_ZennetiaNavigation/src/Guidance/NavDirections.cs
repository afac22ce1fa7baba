using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>The guidance steps of a route with its points, total distance and time.</summary>
    public class NavDirections : List<NavDirection>
    {
        public NavDirections()
        {
            Points = new LatLon[0];
        }

        public NavDirections(bool isRemote, List<Lazy<NavDirection>> directions, LatLon[] points, double totalDistance,
            DistanceUnit distanceUnit, TimeSpan totalTime)
            : base(directions.Select(d => d.Value))
        {
            IsRemote = isRemote;
            Points = points;
            TotalDistanceMeters = MathUtil.ConvertUnits(totalDistance, distanceUnit, DistanceUnit.METERS);
            TotalTime = totalTime;
        }

        /// <summary>The route came from the online (GeoStream) calculator.</summary>
        public bool IsRemote { get; }

        public LatLon[] Points { get; }

        public double TotalDistanceMeters { get; }

        public TimeSpan TotalTime { get; }
    }
}
