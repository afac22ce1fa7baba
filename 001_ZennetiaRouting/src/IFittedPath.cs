/*
 * GPS-fitted path that adds total off-street and on-street distance. Its per-stop breakdowns are
 * obsolete because the whole fit is one segment.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.Routing
{
	public interface IFittedPath : IPath
	{
		Distance TotalOffstreetDistance { get; }
		Distance TotalOnstreetDistance { get; }

		[Obsolete("Redundant as the entire fitted path is treated as a single segment")]
		IEnumerable<TimeAndDistance> StopToStopTimeAndDistances { get; }

		[Obsolete("Redundant as the entire fitted path is treated as a single segment")]
		IEnumerable<PathSegment> StopToStopSegments { get; }
	}
}
