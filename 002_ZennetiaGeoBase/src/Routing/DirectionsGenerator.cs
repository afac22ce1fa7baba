using System;
using System.Collections;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Turns the direction links of a route, one intersection at a time, into the driving events
	/// and directions of a Directions object.
	/// </summary>
	internal class DirectionsGenerator
	{
		/// <summary>A link leaving an intersection and the heading it leaves at.</summary>
		internal class IntersectionLink
		{
			public StreetLink StreetLink;
			public double Heading;
		}

		readonly IRouting _routing;
		readonly DirectionLink _start;
		readonly ArrayList _directs;
		readonly Directions _directions;
		readonly TimeSpan _startTimeOffset;
		readonly DirectionsCompletionRequest _completion;

		internal DirectionsGenerator(IRouting routing, DirectionLink start, ArrayList directs, Directions directions,
			TimeSpan startTimeOffset, DirectionsCompletionRequest completion)
		{
			_routing = routing;
			_start = start;
			_directs = directs;
			_directions = directions;
			_startTimeOffset = startTimeOffset;
			_completion = completion;
		}

		/// <summary>Where the route starts and ends, when the generator is given them.</summary>
		internal IntersectionAppearance StartAppearance { get; set; }

		internal IntersectionAppearance FinalAppearance { get; set; }

		/// <summary>The first intersection described.</summary>
		internal IntersectionDescription FirstDesc { get; private set; }

		/// <summary>Describes the next intersection; false when the route is done.</summary>
		internal bool DescribeNext()
		{
			throw new NotImplementedException("issue 8");
		}

		/// <summary>
		/// Records the illegal movements the route makes so that the router can avoid them; true
		/// when there were any.
		/// </summary>
		internal bool HandleIllegalRoute()
		{
			throw new NotImplementedException("issue 8");
		}
	}
}
