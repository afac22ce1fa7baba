using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase
{
	// Native memory and the structs the reverse geocoder and router hand back.
	internal partial class GBMarshalHelper
	{
		/// <summary>size bytes from a native allocator; they live as long as the allocator.</summary>
		internal static IntPtr Alloc(IntPtr allocator, int size)
		{
			return GBInterop.Allocator_Alloc(allocator, size);
		}

		/// <summary>The items converted one by one, in a counted pointer array from the allocator.</summary>
		internal static unsafe NativeList ToNativeList<T>(IntPtr allocator, IEnumerable<T> items, Func<T, IntPtr> convert)
		{
			var converted = new List<IntPtr>();
			foreach (var item in items)
				converted.Add(convert(item));
			var list = new NativeList
			{
				count = converted.Count,
				items = (IntPtr*)Alloc(allocator, Math.Max(1, IntPtr.Size * converted.Count))
			};
			for (int i = 0; i < converted.Count; i++)
				list.items[i] = converted[i];
			return list;
		}

		internal static Address gb_addressToAddress(gb_address gba)
		{
			return new Address(gba);
		}

		internal static AddressEx gb_addressToAddressEx(gb_address gba)
		{
			var addr = new AddressEx(gba);
			// The street's names, and its number and names as one text, as AddressEx(number, names, ...) makes them.
			var names = gba.street_name == null ? new Address.NameInfo[0] : gba.NameInfos;
			addr.Names = Array.ConvertAll(names, n => new AddressEx.NameDesc { Name = n.Name, HighwayType = n.IsHighwayName ? 1 : 0 });
			if (names.Length > 0)
				addr.CatName = (addr.Number > 0 ? addr.Number + " " : "") + string.Join("/", Array.ConvertAll(names, n => n == names[0] ? n.Name : "[" + n.Name + "]"));
			return addr;
		}

		/// <summary>
		/// Calls action with the arguments as the native reverse geocoder reads them; the names
		/// they point to are freed when it returns.
		/// </summary>
		internal static void WithArgsAsInteropArgs(ReverseGeoCodeArgs args, Action<ReverseGeocodeInteropArgs> action)
		{
			var lastNames = args.LastNames ?? new string[0];
			var namePointers = new IntPtr[lastNames.Length];
			IntPtr nameArray = IntPtr.Zero;
			try
			{
				for (int i = 0; i < lastNames.Length; i++)
					namePointers[i] = StringUtil.StringToHGlobalUTF8(lastNames[i]);
				if (namePointers.Length > 0)
				{
					nameArray = Marshal.AllocHGlobal(IntPtr.Size * namePointers.Length);
					Marshal.Copy(namePointers, 0, nameArray, namePointers.Length);
				}
				action(new ReverseGeocodeInteropArgs
				{
					location = args.Location,
					speed = args.Speed,
					global = args.Global ? 1 : 0,
					mode = args.Mode,
					fallbackThresholdMeters = args.FallbackThresholdMeters,
					fallbackMode = args.FallbackMode,
					crossStreetDist = args.CrossStreetDist,
					heading = args.Heading,
					lastNames = nameArray,
					numLastNames = namePointers.Length,
					maxDistance = args.MaxDistance,
					alignSearchLimit = args.AlignSearchLimit,
					useRoadWidth = args.UseRoadWidth ? 1 : 0,
				});
			}
			finally
			{
				foreach (var pointer in namePointers)
					if (pointer != IntPtr.Zero)
						Marshal.FreeHGlobal(pointer);
				if (nameArray != IntPtr.Zero)
					Marshal.FreeHGlobal(nameArray);
			}
		}
	}
}
