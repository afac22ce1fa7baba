using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
	/// <summary>
	/// The path service's reply (V2Encoding.GetPathResponseFromJson): an error, or the routes with
	/// their legs, and the warnings.
	/// </summary>
	[Unobfuscated]
	internal class PathResponse
	{
		/// <summary>
		/// When Error is set, readers throw with its message and do not look at Routes.
		/// </summary>
		public Issue Error;
		public List<Issue> Warnings;
		/// <summary>
		/// The readers shown use only Routes[0].
		/// </summary>
		public List<RouteResponse> Routes;

		[Unobfuscated]
		internal class Issue
		{
			public string Type;
			public string Message;
			public Dictionary<string, string> OtherDetails;
		}

		[Unobfuscated]
		internal class RouteResponse
		{
			public string Id;
			public Issue Error;
			public List<Issue> Warnings;
			public string TrafficDecoderId;
			public TimeSpan TotalDuration;
			public TimeSpan TotalDrivingDuration;
			public TimeSpan TotalStopDuration;
			public TimeSpan TotalIdleDuration;
			public int TotalDistance;
			public int TotalTrafficPenalty;
			/// <summary>
			/// Legs and each leg's Path may be null; the directions builders treat a null Path as
			/// empty.
			/// </summary>
			public List<RouteLeg> Legs;
		}

		[Unobfuscated]
		internal class RouteLeg
		{
			public TimeSpan Duration;
			public DateTime DepartureTime;
			public DateTime ArrivalTime;
			/// <summary>
			/// NavigoRouteRequest passes this on to the directions as meters.
			/// </summary>
			public int DistanceMeters;
			public int TrafficPenalty;
			public List<LatLon> Path;
			public List<Violation> Violations;
		}

		[Unobfuscated]
		internal class Violation
		{
			public string Type;
			public List<LatLon> Geometry;
			public List<Reason> Reasons;
		}

		[Unobfuscated]
		internal class Reason
		{
			public string Type;
			public string Comparison;
			public string Value;
		}
	}
}
