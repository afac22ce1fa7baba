using System.Collections.Generic;
using Zennetia.GeoBase.InternalAPI.Routing.AccessPath;

namespace Zennetia.Sites.Core.Routing
{
	/// <summary>
	/// Used to provide access to accessor functions on this dll.
	/// </summary>
	internal class AccessPathAccessor
	{
		/// <summary>
		/// Wraps a path so that its Points list can be reached from this assembly; the list is
		/// returned by reference.
		/// </summary>
		public AccessPathAccessor(AccessPath path)
		{
			AccessPath = path;
		}

		AccessPath AccessPath { get; set; }

		public List<PathPoint> Points
		{
			get { return AccessPath.Points; }
		}
	}
}
