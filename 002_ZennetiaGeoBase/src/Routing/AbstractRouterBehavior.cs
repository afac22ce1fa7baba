/*
 * Abstract base for disposable router behaviors that hand internal callers a native pointer.
 */
using System;

namespace Zennetia.GeoBase.Routing
{
	abstract class AbstractRouterBehavior : IDisposable
	{
		internal abstract IntPtr UnmanagedBehavior { get; }

		public abstract void Dispose();
	}
}
