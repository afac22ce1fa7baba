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
			throw new NotImplementedException("issue 8");
		}
	}
}
