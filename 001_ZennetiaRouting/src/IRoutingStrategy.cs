/*
 * Routing options, each possibly unset: U-turn, ferry, toll and same-side choices, estimate
 * permission, custom access keys, and config id, key and URI for an external service.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.Routing
{
	public interface IRoutingStrategy
	{
		IResolvable<bool> AllowUTurns { get; }
		IResolvable<bool> AllowFerries { get; }
		IResolvable<bool> UseTollRoads { get; }
		IResolvable<bool> SameSideRouting { get; }
		IResolvable<bool> AllowEstimatedResult { get; }
		IResolvable<IEnumerable<string>> CustomRoutingAccessKeys { get; }
		IResolvable<string> NavigoConfigId { get; }
		IResolvable<string> NavigoKey { get; }
		IResolvable<Uri> NavigoUri { get; }
	}
}
