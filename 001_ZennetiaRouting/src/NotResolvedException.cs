/*
 * Marker exception with no members, catchable as InvalidOperationException.
 */
using System;

namespace Zennetia.Routing
{
    public class NotResolvedException : InvalidOperationException
    { }
}
