/*
 * Directions result: driving instructions, the path, the culture used for text, and any violated
 * constraints.
 */
using System.Collections.Generic;
using System.Globalization;
using Zennetia.Routing.Internal;

namespace Zennetia.Routing
{
	public interface IDirections
	{
		IEnumerable<IDrivingAction> Instructions { get; }
		IPath Path { get; }
		CultureInfo Culture { get; }
		IEnumerable<Constraints.IConstraint> Violations { get; }
	}
}
