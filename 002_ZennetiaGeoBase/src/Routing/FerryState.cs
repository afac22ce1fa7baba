/*
 * Turns intersection descriptions met while the route is on a ferry into driving events, keeping
 * drivingEvent as the tail of the event chain and returning the state for the next description.
 * Arriving at the next stop closes the leg and returns a StartState, while a waypoint only gets a
 * note. Embarking, changing ferry and disembarking each add a FerryMovementEvent; disembarking
 * hands over to a DrivingState. An intersection entry is passed to an IntersectionState.
 */
namespace Zennetia.GeoBase.Routing
{
	/// <summary>The storytelling state of the directions engine for processing a VF.</summary>
	class FerryState : DirectionState
	{
		public FerryState(DirectionStateInfo info, IntersectionDescription id_start) : base(info) { }

		public override DirectionState Consume(IntersectionDescription interDesc, ref DrivingEvent drivingEvent, Directions directions)
		{										
			// Counts as arrival only at an endpoint that is the next stop and whose previous
			// description exists and is not itself an endpoint.
			if (interDesc.Type == IntersectionType.int_EndPoint && directions.CheckIsNextStop(interDesc.Intersection) && interDesc.last != null && interDesc.last.Type != IntersectionType.int_EndPoint)//arrived
			{	
				if (interDesc.IsWaypoint)
				{
					interDesc.AddNote(new WayPointEvent(interDesc, directions));
					return this;
				}
				else
				{
					// The arrival movement is built from the previous description and chained
					// after the tail, then the ArriveEvent follows it and becomes the new tail.
					var ame		= new ArrivalMovementEvent(interDesc.last, directions);
					ame.interDesc	= interDesc.last;
					if (drivingEvent != null) drivingEvent.next = ame;
					drivingEvent	= ame;
					drivingEvent.next = new ArriveEvent(interDesc, directions);
					drivingEvent	= drivingEvent.next;
					return new StartState(info);
				}
			}

			switch(interDesc.Type)
			{	
				case IntersectionType.int_Complex:
					// A complex intersection is absorbed as distance only when its appearance is
					// virtual; otherwise it goes to GetUnhandledIntersection.
					if(interDesc.IntersectionAppearance is VirtualIntersectionAppearance == false)
						return GetUnhandledIntersection(interDesc, info);
					AddDistance(ref drivingEvent, interDesc, directions);
					return this;
				case IntersectionType.int_4Way:
					if(interDesc.IntersectionAppearance is VirtualIntersectionAppearance == false)
						return GetUnhandledIntersection(interDesc, info);
					AddDistance(ref drivingEvent, interDesc, directions);
					return this;

				case IntersectionType.int_EmbarkFerry:
				{				
					// Each ferry transition chains a FerryMovementEvent, makes it the tail, then
					// adds distance through it.
					var fme				= new FerryMovementEvent(interDesc, directions);
					drivingEvent.next	= fme;
					drivingEvent		= fme;
					AddDistance(ref drivingEvent, interDesc, directions);
					return this;
				}
				case IntersectionType.int_DisembarkFerry:
				{
					var fme				= new FerryMovementEvent(interDesc, directions);
					drivingEvent.next	= fme;
					drivingEvent		= fme;
					AddDistance(ref drivingEvent, interDesc, directions);
					return new DrivingState(info);
				}
				case IntersectionType.int_ChangeFerry:
				{
					var fme				= new FerryMovementEvent(interDesc, directions);
					drivingEvent.next	= fme;
					drivingEvent		= fme;
					AddDistance(ref drivingEvent, interDesc, directions);
					// Changing ferry returns a new FerryState instead of this one.
					return new FerryState(info, interDesc);
				}
				case IntersectionType.int_IntersectionEntry:
				{				
					// The new IntersectionState consumes the same description at once, and its
					// result becomes the next state.
					DirectionState		ds	= new IntersectionState(info, interDesc, 0, 0, true, true, null, null);
					return ds.Consume (interDesc, ref drivingEvent, directions);
				}
				case IntersectionType.int_Continue :
					AddDistance(ref drivingEvent, interDesc, directions);
					return this;
				default :
					return GetUnhandledIntersection(interDesc, info);
			}
		}
	}
}
