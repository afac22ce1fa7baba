using System.Linq;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation
{
    /// <summary>
    /// Puts the notes of the route's sites on its directions: the departure site's notes on the
    /// first movement, the destination's arrival notes on the last, as movement tags. The note
    /// notification announces a tag as the vehicle comes within its distance.
    /// </summary>
    public static class DirectionsAnnotator
    {
        public static void AddSiteNotes(Directions directions, NavigationStop departure, NavigationStop destination)
        {
            var points = directions?.Points;
            if (points == null || points.Length < 2) return;
            if (!string.IsNullOrWhiteSpace(departure?.Site?.DepartureNotes))
            {
                Tag(directions, 0, departure.Site.DepartureNotes);
            }
            if (!string.IsNullOrWhiteSpace(destination?.Site?.ArrivalNotes))
            {
                // Tagged at the route's last point, announced from the arrival movement's distance.
                var last = directions.OfType<Movement>().LastOrDefault();
                Tag(directions, last == null ? points.Length - 1 : last.Dir.directionPointIndex, destination.Site.ArrivalNotes);
            }
        }

        static void Tag(Directions directions, int pointIndex, string notes)
        {
            try
            {
                directions.AddTag(pointIndex, notes);
            }
            catch (System.ArgumentOutOfRangeException e)
            {
                Logger.Log($"Site notes not put on the route: {e.Message}");
            }
        }
    }
}
