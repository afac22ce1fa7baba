/*
 * Defines a serializable InvalidOperationException subtype for route matrices, built from a
 * message through an internal constructor.
 */
using System;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
	[Serializable]
	public class RouteMatrixOperationNotSupportedException : InvalidOperationException
	{
		internal RouteMatrixOperationNotSupportedException(string msg) : base(msg)
		{
		}
	}
}
