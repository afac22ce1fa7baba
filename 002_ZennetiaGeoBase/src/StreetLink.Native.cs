using System;
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase
{
	// Reading a link from the map data.
	partial class LocalStreetLink
	{
		/// <summary>
		/// Reads the link from the native library on first use: its numbers, flags, points,
		/// names and postcodes are copied out before the native link is released.
		/// </summary>
		void EnsureInitialized()
		{
			if (_initialized)
				return;
			lock (this)
			{
				if (_initialized)
					return;
				var unmanaged = new UnmanagedStreetLink();
				unmanaged.Allocate();
				try
				{
					GBInterop.GeoBaseBuildLink(linkid, linkno, ref unmanaged);
					try
					{
						_unmanaged = unmanaged;
						ExtractPoints();
						var names = new string[unmanaged.NumNames];
						for (int i = 0; i < names.Length; i++)
							names[i] = StringUtil.UTF8PtrToString(Marshal.ReadIntPtr(unmanaged.Names, i * IntPtr.Size));
						_names = names;
						_lzip = unmanaged.LZip == IntPtr.Zero ? string.Empty : StringUtil.UTF8PtrToString(unmanaged.LZip);
						_rzip = unmanaged.RZip == IntPtr.Zero ? string.Empty : StringUtil.UTF8PtrToString(unmanaged.RZip);
					}
					finally
					{
						GBInterop.GeoBaseUnrefLink(ref unmanaged);
					}
				}
				finally
				{
					unmanaged.Free();
				}
				// The copy keeps the numbers; its pointers are not read again.
				_unmanaged.Points = IntPtr.Zero;
				_unmanaged.Names = IntPtr.Zero;
				_initialized = true;
			}
		}
	}
}
