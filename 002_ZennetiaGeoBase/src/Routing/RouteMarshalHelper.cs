using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Marshalling for the routing calls that take arrays or counted buffers.
	/// </summary>
	internal static class RouteMarshalHelper
	{
		/// <summary>The custom routing access keys a router checks, as the native side reads them.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal unsafe struct CustomRoutingAccessKeyList
		{
			public uint* keys;
			public int count;
		}

		internal static unsafe void RoutingSetCustomRoutingAccessKeys(IntPtr routing, uint[] keys)
		{
			keys = keys ?? new uint[0];
			fixed (uint* pKeys = keys)
			{
				var list = new CustomRoutingAccessKeyList { keys = pKeys, count = keys.Length };
				RoutingInterop.RoutingSetCustomRoutingAccessKeys(routing, &list);
			}
		}

		/// <summary>
		/// The address of a link and, when points is given, its shape as x,y pairs (length counts
		/// the points). False when the link is not found.
		/// </summary>
		internal static bool GeoBaseQueryLinkInfo(FeatureInfo street, uint linkNo, ref GBMarshalHelper.gb_address address, uint[] points, ref int length)
		{
			uint maxPoints = points == null ? 0 : (uint)(points.Length / 2);
			return RoutingInterop.GeoBaseQueryLinkInfo(street, linkNo, ref address, points, ref length, maxPoints) != 0;
		}
	}
}
