/*
 * A traffic source that exposes an unmanaged handle and is IDisposable, so owners should dispose
 * of it.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Traffic
{
    [Unobfuscated]
    internal interface INativeTrafficSource : IDisposable, IGenericTrafficSource
    {
        IntPtr UnmanagedSource { get; }
    }
}
