using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// A movement the router may make only at a speed limit: 0 mph forbids it (an illegal turn or
	/// U-turn).
	/// </summary>
	class SpeedLimitConstraint : ConstraintInfo
	{
		readonly uint _speedMph;

		internal SpeedLimitConstraint(uint speedMph)
		{
			_speedMph = speedMph;
		}

		/// <summary>The U-turn from the first link's end back along the end link, limited to speedMph.</summary>
		internal static SpeedLimitConstraint CreatePenaltyForUTurn(DirectionLink firstLink, DirectionLink endLink, uint speedMph)
		{
			var constraint = new SpeedLimitConstraint(speedMph);
			constraint.GenerateInfo(firstLink, endLink);
			return constraint;
		}

		/// <summary>The turn from one link to the next, forbidden.</summary>
		internal static SpeedLimitConstraint CreateForbidForIllegalTurn(DirectionLink fromLink, DirectionLink toLink)
		{
			var constraint = new SpeedLimitConstraint(0);
			constraint.GenerateInfo(fromLink, toLink);
			return constraint;
		}

		internal override void ApplyToRouting(IntPtr routing)
		{
			var linkIds = _linkIds.ToArray();
			RoutingInterop.RoutingCreateConstraintWithSpeedLimit(routing, FirstLinkId, linkIds, linkIds.Length,
				StartLocation, FirstInterLocation, EndLocation, _speedMph);
		}
	}
}
