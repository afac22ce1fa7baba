using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// A movement that costs the router extra time (a U-turn, crossing traffic).
	/// </summary>
	class TimePenaltyConstraint : ConstraintInfo
	{
		/// <summary>
		/// In hundredths of a second: 3000 is a 30-second penalty.
		/// </summary>
		readonly uint _penaltyCentiseconds;

		internal TimePenaltyConstraint(uint penaltyCentiseconds)
		{
			_penaltyCentiseconds = penaltyCentiseconds;
		}

		internal static TimePenaltyConstraint CreatePenaltyForUTurn(DirectionLink firstLink, DirectionLink endLink, uint penaltyCentiseconds)
		{
			// GenerateInfo has to run before ApplyToRouting, which reads the links and locations
			// it sets.
			var constraint = new TimePenaltyConstraint(penaltyCentiseconds);
			constraint.GenerateInfo(firstLink, endLink);
			return constraint;
		}

		internal static TimePenaltyConstraint CreatePenaltyForTrafficCrossing(DirectionLink fromLink, DirectionLink toLink, uint penaltyCentiseconds)
		{
			// Same steps as the U-turn factory. Only the meaning of the two links differs.
			var constraint = new TimePenaltyConstraint(penaltyCentiseconds);
			constraint.GenerateInfo(fromLink, toLink);
			return constraint;
		}

		internal override void ApplyToRouting(IntPtr routing)
		{
			// The ids are copied once so that the array and the count passed agree.
			var linkIds = _linkIds.ToArray();
			RoutingInterop.RoutingCreateConstraintWithTimePenalty(routing, FirstLinkId, linkIds, linkIds.Length,
				StartLocation, FirstInterLocation, EndLocation, _penaltyCentiseconds);
		}
	}
}
