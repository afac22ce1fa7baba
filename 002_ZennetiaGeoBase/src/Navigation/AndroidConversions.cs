/*
 * Decides when two kinds of navigation notification fire, each overriding the base Notification
 * checks and storing the given handler in m_Handler. The roundabout notification keeps state
 * across calls: when it first sees a roundabout event, it records that event and a distance
 * threshold, and it fires once later, after the direction has moved past that roundabout. The
 * departure notification keeps no state and fires whenever the current direction is a departure
 * event. Neither one fires on map-follow checks.
 */
using Zennetia.GeoBase.Routing;
using Android;
using Android.Media;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Notifies when the vehicle is exiting the roundabout.
    /// </summary>
    public class RoundaboutExitNotification : Notification
    {
        /// <summary>
        /// The roundabout being tracked; null means no roundabout is pending, and it is cleared
        /// again once the notification fires.
        /// </summary>
        RoundAboutMovementEvent roundabout = null;
        double notifyDist = 0;

        public RoundaboutExitNotification(NotificationDelegate handler)
        {
            this.m_Handler = handler;
        }

        public override bool ShouldRaiseMapFollow(Position pos, LatLon loc)
        {
            return false;
        }

        public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc, DistanceMeter interDist)
        {
            // The call that first picks up a roundabout only sets up the threshold and returns
            // false; it never fires on that call.
            if (roundabout == null && desc.Dir.Dir is RoundAboutMovementEvent)
            {
                roundabout = desc.Dir.Dir as RoundAboutMovementEvent;
                notifyDist = 0;
                DistanceMeter dist = new DistanceMeter();

                // Walks the intersections from the one after the entry up to, but not including,
                // the exit intersection, adding each inbound link's points to a running distance.
                for (IntersectionDescription i = roundabout.Entry.next; i != roundabout.inter; i = i.next)
                {
                    foreach (LatLon ll in i.inbound.points)
                        dist.Add(ll);

                    // When an intersection has exactly one other link and that link can be taken,
                    // the running distance so far is saved; the last such intersection before the
                    // exit sets the final threshold.
                    if (i.OtherLinks.Count == 1)
                    {
                        StreetLink nextLink = i.OtherLinks[0];
                        if (i.LinkCanBeTraversedFromHere(nextLink))
                            notifyDist = dist.Distance(DistanceUnit.RADIANS);
                    }
                }
                
            }
            else if (roundabout != null && roundabout != desc.Dir.Dir && (desc.GetDistance(DistanceUnit.RADIANS)) > notifyDist)
            {
                // Clearing the tracked roundabout makes the notification fire only once for each
                // roundabout.
                roundabout = null;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Notifies when the vehicle is departing.
    /// </summary>
    public class DepartureNotification : Notification
    {
        public DepartureNotification(NotificationDelegate handler)
        {
            this.m_Handler = handler;
        }

        public override bool ShouldRaiseMapFollow(Position pos, LatLon loc)
        {
            return false;
        }

        public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc, DistanceMeter interDist)
        {
            // A missing event or direction never fires.
            if (desc == null || desc.Dir == null)
                return false;

            return (desc.Dir.Dir is DepartureMovementEvent);
        }
    }
}
