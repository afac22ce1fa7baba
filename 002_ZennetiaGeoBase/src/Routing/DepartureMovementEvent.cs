/*
 * Describes a departure at an intersection and derives, from its outbound links, the heading and
 * target street that DepartureMovement later reads. UpdateSelfForNewInterDesc runs from the
 * constructor and again whenever InterDesc is replaced, which keeps heading, TargetStreet,
 * FirstLink and LastLink in step with the current intersection.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
    [Unobfuscated]
    [JSONSerializable]
    [Preserve( AllMembers = true )]
	public class DepartureMovementEvent : MovementEvent
	{
        protected DepartureMovementEvent() { }

		private DrivingEvent    _strongRefPrev;

		public override DrivingEvent prev
		{
			// Reads the value kept in this class rather than base.prev, and falls back to next
			// when no previous event was set.
			get { return _strongRefPrev ?? next; }
			set
			{
				base.prev     = value;
				_strongRefPrev = value;
			}
		}

		public DepartureMovementEvent( IntersectionDescription intr, Directions directions )
			: base( intr, directions )
		{
			UpdateSelfForNewInterDesc();
		}

		public IntersectionDescription InterDesc
		{
			get { return inter; }
			set
			{
				inter = value;
				UpdateSelfForNewInterDesc();
			}
		}

		private void UpdateSelfForNewInterDesc()
		{
			DirectionLink   nextLink = inter.outbound;

			// Skips zero-length links so that the heading and street come from the first outbound
			// link that has length.
			while( nextLink != null && nextLink.HasZeroLength )
				nextLink = nextLink.Next;

			bool turningToOSAP  = nextLink != null && ( nextLink.m_To is OverlayIntersectionAppearance || ( nextLink.Next != null && nextLink.Next.OffStreet ));
			bool onOSAP         = nextLink != null && nextLink.OffStreet;

			if( nextLink != null && onOSAP )
			{
				// We don't want simple turns that aren't like OSAP to next.
				bool    nextIsSimpleOSAP = nextLink.m_To is OverlayIntersectionAppearance && TurnClassifier.IsSimpleTurnAtEnd( nextLink.m_To );

				// An off-street first link is passed over unless it leads into an off-street area.
				// Even then it is passed over when it ends in a simple turn at an overlay
				// intersection.
				if( !turningToOSAP || nextIsSimpleOSAP )
				{
					nextLink    = nextLink.Next;
					onOSAP      = nextLink != null && nextLink.OffStreet;
				}
			}

			if( nextLink != null && (!onOSAP || turningToOSAP ))
			{
				heading         = nextLink.StartHeading;
				TargetStreet    = nextLink.DetailedStreetName.ConcatenatedName;
			}
			else
			{
				// A heading of -1 tells DepartureMovement there is none. The street then comes
				// from the intersection's exit street, if it has one.
				heading         = -1;
				TargetStreet    = inter.ExitStreetNameDetails != null ? inter.ExitStreetNameDetails.ConcatenatedName : null;
			}

			FirstLink = inter.inbound;
			LastLink = inter.outbound;
		}

		public override MovementType GetMovementType()
		{
			return MovementType.Depart | (inter.TurnLeft ? MovementType.Left : MovementType.Right);
		}

		public override Movement CreateMovement()
		{
			m_Direction = new DepartureMovement( this );
			return (Movement)m_Direction;
		}
	}
}
