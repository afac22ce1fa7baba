using System;
using Zennetia.GeoBase.Navigation;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// This class is used internally by the Directions, Instructions and WithinTimeCalculation classes
	/// to represent a route that is specified by the route object and properties that can be passed to
	/// the Directions., Instructions. and WithinTimeCalculation classes
	/// </summary>
	abstract class ConstraintInfo
	{
		public ulong FirstLinkId { get; private set; }
		protected List<ulong> _linkIds { get; private set; }

		internal LatLon StartLocation { get; private set; }
		public LatLon FirstInterLocation { get; private set; }
		public LatLon EndLocation { get; private set; }

		public bool IsDynamic { get; private set; }

		internal void SetInfo(ulong firstLinkId, List<ulong> linkIds, LatLon startLocation, LatLon firstInterLocation, LatLon endLocation, bool isDynamic)
		{
			FirstLinkId = firstLinkId;
			_linkIds = linkIds;
			StartLocation = startLocation;
			FirstInterLocation = firstInterLocation;
			EndLocation = endLocation;

			IsDynamic = isDynamic;
		}

		/// <summary>
		/// With a single link on the same street the route reduces to the end link alone. Otherwise
		/// the code walks back from the end to the start, inserting each link at the front so the
		/// ids run start to end.
		/// </summary>
		internal void GenerateInfo(DirectionLink firstLink, DirectionLink endLink)
		{
			// A leading waypoint link is skipped so the first real link is used.
			if (firstLink is WayPointLink)
			{
				firstLink = firstLink.Next;
			}

			ulong endLinkId = endLink.LinkId;

			if (endLink.SourceLink.SameStreetLinkAs(endLink.m_From.RouteTo))
			{
				List<ulong> linkIds = new List<ulong>();
				linkIds.Add(endLinkId);
				SetInfo(endLinkId, linkIds, endLink.m_From.Route.Location, endLink.m_From.Location, endLink.LastPoint, true);
			}
			else
			{
				// Start at end
				var toAppearance = endLink.m_From;
				var startLocation = firstLink.FirstPoint;
				var linkIds = new List<ulong>();

				while (toAppearance.Route.Location != startLocation)
				{
					var routeToLink = toAppearance.RouteTo;
					
					linkIds.Insert(0, routeToLink.LinkId);
					toAppearance = toAppearance.Route;
				}

				// An end waypoint link adds no id of its own.
				if (!(endLink is WayPointLink))
				{
					linkIds.Add(endLinkId);
				}

				SetInfo(firstLink.LinkId, linkIds, startLocation, firstLink.LastPoint, endLink.LastPoint, true);
			}
		}

		internal virtual void WriteToDebugLog(string purpose, DebugLogSet logSet = DebugLogSet.RouteDetail)
		{
			foreach (ulong linkId in _linkIds)
			{
			}
		}

		internal abstract void ApplyToRouting(IntPtr routing);

		/// <summary>
		/// Returns true if another ConstraintLinks object is equal to this one.
		/// </summary>
		/// <param name="cl"></param>
		/// <returns>Bool indicating whether the links are equal</returns>
		public virtual bool EqualsTo(ConstraintLinks cl)
		{
			if (cl == null)
			{
				return false;
			}

			if (cl.endLocation != EndLocation)
			{
				return false;
			}

			if (cl.fromLinkId != FirstLinkId)
			{
				return false;
			}

			if (cl.links.Length != _linkIds.Count)
			{
				return false;
			}

			for (int i = 0; i < cl.links.Length; i++)
			{
				if (cl.links[i] != _linkIds[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Override hash code to allow equivilent objects to caclulate the same hashcode
		/// </summary>
		public override int GetHashCode()
		{
			// XOR ignores order, so reordered ids hash alike; equality still checks order.
			int i = StartLocation.GetHashCode() ^
					EndLocation.GetHashCode() ^
					FirstLinkId.GetHashCode();

			for (int c = 0; c < _linkIds.Count; c++)
			{
				i ^= _linkIds[c].GetHashCode();
			}

			return i;
		}
	}
}
