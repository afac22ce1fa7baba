using System.Linq;
using Zennetia.GeoBase.Routing;


namespace Zennetia.GeoBase.Navigation
{
	/// <summary>
	/// Raised when the current location comes within the distance given by the first tag
	/// of the upcoming movement, unless its note has already been announced.
	/// </summary>
	public class NoteNotification : Notification
	{
        public NoteNotification(NotificationDelegate handler)
        {
            m_Handler = handler;
        }

        public override bool ShouldRaiseMapFollow(Position pos, LatLon loc)
        {
            return false;
        }

        public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc, DistanceMeter interDist)
        {
            // Once the note is marked announced, the alert is not raised again for the same event.
            if (desc == null || desc.Dir == null || desc.IsNoteAnnounced)
            {
                return false;
            }

            var dir = desc.Dir as Movement;

            if (dir != null)
            {
                var tags = dir.GetTags();

                if (tags.Any())
                {
                    var tag = tags.First();

                    // Both distances are in radians, so the comparison needs no unit conversion.
                    var distanceTo = loc.DistanceTo(desc.Dir.Location, DistanceUnit.RADIANS);

                    // Only the first tag's distance counts; later tags never trigger the alert.
                    return tag.DistanceInRadians >= distanceTo;
                }
            }

			return false;
		}
	}
}
