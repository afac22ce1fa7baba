using System;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// The direction state inside an intersection: from its entry to its exit it decides the turn
	/// made, with the side streets passed before it.
	/// </summary>
	internal class IntersectionState : DirectionState
	{
		readonly IntersectionDescription _entry;
		readonly int _numLefts;
		readonly int _numRights;
		readonly bool _confidentAboutNumLefts;
		readonly bool _confidentAboutNumRights;
		readonly string _prevLeft;
		readonly string _prevRight;

		public IntersectionState(DirectionStateInfo info, IntersectionDescription entry, int numLefts, int numRights,
			bool confidentAboutNumLefts, bool confidentAboutNumRights, string prevLeft, string prevRight)
			: base(info)
		{
			_entry = entry;
			_numLefts = numLefts;
			_numRights = numRights;
			_confidentAboutNumLefts = confidentAboutNumLefts;
			_confidentAboutNumRights = confidentAboutNumRights;
			_prevLeft = prevLeft;
			_prevRight = prevRight;
		}

		public override DirectionState Consume(IntersectionDescription interDesc, ref DrivingEvent drivingEvent, Directions directions)
		{
			// Inside the intersection the links are only passed through; on the way out the
			// whole crossing, from the entry's inbound link to this exit, is one turn.
			if (interDesc.Type == IntersectionType.int_IntersectionEntry && interDesc != _entry)
				return new DrivingState(info, _numLefts, _numRights, _confidentAboutNumLefts, _confidentAboutNumRights,
					_prevLeft, _prevRight).Consume(interDesc, ref drivingEvent, directions);
			if (interDesc.Type == IntersectionType.int_IntersectionEntry || interDesc.Type == IntersectionType.int_InsideIntersection)
			{
				AddDistance(ref drivingEvent, interDesc, directions);
				return this;
			}

			var angle = MathUtil.HeadingDiff(_entry.EntryHeading, interDesc.ExitHeading);
			AddDistance(ref drivingEvent, interDesc, directions);
			if (Math.Abs(angle) > TurnClassifier.minDetectableTurn || interDesc.ChangesName)
			{
				interDesc.TurnLeft = angle < -TurnClassifier.minDetectableTurn;
				interDesc.TurnRight = angle > TurnClassifier.minDetectableTurn;
				var turn = new TurnMovementEvent(interDesc, directions)
				{
					NumLefts = _numLefts,
					NumRights = _numRights,
					ConfidentAboutNumLefts = _confidentAboutNumLefts,
					ConfidentAboutNumRights = _confidentAboutNumRights,
					PrevLeft = _prevLeft,
					PrevRight = _prevRight
				};
				turn.InterDesc = interDesc;
				turn.heading = interDesc.ExitHeading;
				turn.FirstLink = _entry.inbound;
				turn.LastLink = interDesc.outbound;
				drivingEvent.next = turn;
				drivingEvent = turn;
			}
			return new DrivingState(info);
		}
	}
}
