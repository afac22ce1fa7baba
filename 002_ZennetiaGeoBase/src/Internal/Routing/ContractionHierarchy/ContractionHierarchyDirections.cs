using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
	/// <summary>
	/// The directions the path service gives for a route, with its reply.
	/// </summary>
	[Unobfuscated]
	internal class ContractionHierarchyDirections
	{
		public Directions Directions { get; private set; }

		public PathResponse PathResponse { get; private set; }

		ContractionHierarchyDirections()
		{
			Directions = new Directions();
		}

		public ContractionHierarchyDirections(LocalRoute route, string hostName, int port, TimeSpan timeout, Dictionary<string, object> clientProperties, ICancellationStatus cancellationToken)
		{
			throw new NotImplementedException("issue 8");
		}

		/// <summary>No route: empty directions and no reply.</summary>
		public static ContractionHierarchyDirections Empty()
		{
			return new ContractionHierarchyDirections();
		}
	}
}
