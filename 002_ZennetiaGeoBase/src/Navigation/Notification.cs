namespace Zennetia.GeoBase.Navigation
{
	/// <summary>
	/// A condition on the vehicle's progress along a route (near a turn, a note...) and the
	/// handler to call when it holds.
	/// </summary>
	public abstract class Notification
	{
		protected NotificationDelegate m_Handler;

		public NotificationDelegate Handler
		{
			get { return m_Handler; }
		}

		/// <summary>Whether the handler should be called for this event at this position.</summary>
		public abstract bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc, DistanceMeter interDist);

		/// <summary>Whether the map should follow the vehicle for this position.</summary>
		public abstract bool ShouldRaiseMapFollow(Position pos, LatLon loc);
	}
}
