using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// Raised as the vehicle comes to a step: once within each distance window of the policy, and
    /// once as each time of the policy before the step is reached.
    /// </summary>
    public class TurnAnnouncementNotification : Notification
    {
        readonly INotificationCoordinator _policy;
        readonly Dictionary<int, HashSet<object>> _announced = new Dictionary<int, HashSet<object>>();

        public TurnAnnouncementNotification(NotificationDelegate handler, INotificationCoordinator policy)
        {
            m_Handler = handler;
            _policy = policy;
        }

        public override bool ShouldRaiseMapFollow(Position pos, LatLon loc) => false;

        public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc, DistanceMeter interDist)
        {
            if (desc == null) return false;
            if (!_announced.TryGetValue(desc.DirectionPointIndex, out var done))
            {
                _announced[desc.DirectionPointIndex] = done = new HashSet<object>();
            }
            var meters = desc.GetDistance(DistanceUnit.METERS);
            var window = _policy.DistancePolicy.FirstOrDefault(w => meters <= w.EarliestMeters && meters >= w.LatestMeters);
            if (window != null && done.Add(window)) return true;
            var time = _policy.TimePolicy.Where(t => desc.Time <= t).OrderBy(t => t).FirstOrDefault();
            return time > System.TimeSpan.Zero && done.Add(time);
        }
    }
}
