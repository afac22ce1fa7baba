using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Mirrored in a native header, so the order Implied, Allowed, Forbidden fixes the values 0, 1,
	/// 2.
	/// </summary>
	[MakeNativeEnum("routing/strategy/DeadendUTurnBehavior_gen.h", "DeadendUTurnBehavior", "DeadendUTurnBehavior")]
	internal enum DeadendUTurnBehavior
	{
		/// <summary>Use the value specified by other configurations. This value is only valid when calling IRoute.ForceDeadendUTurnBehavior.</summary>
		Implied,
		/// <summary>U-turn behavior occurs only when required by network constraints.</summary>
		Allowed,
		/// <summary>Do not U-Turn at dead-end links. Corresponds to UTurnRoutingConfiguration::DeadEndBehavior::RequireProhibition.</summary>
		Forbidden,
	}
}
