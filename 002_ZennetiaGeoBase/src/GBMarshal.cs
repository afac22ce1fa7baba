using System;
using System.Runtime.InteropServices;
using System.Text;
using Zennetia.GeoBase.Internal;
// ReSharper disable InconsistentNaming

#if !DOTNET
namespace Zennetia.GeoBase
{
	internal class GBMarshal
	{
		public static string PtrToStringAnsi(IntPtr ptr, int count)
		{
			return Marshal.PtrToStringAnsi(ptr, count);
		}
		public static string PtrToStringAnsi(IntPtr ptr)
		{
			return Marshal.PtrToStringAnsi(ptr);
		}

		public static string PtrToStringUTF8(IntPtr ptr)
		{
			if (ptr == IntPtr.Zero)
				return null;
			int len = 0;
			
			while (Marshal.ReadByte(ptr, len) != 0)
				len++;
			
			if (len == 0)
				return string.Empty;
			
			byte[] array = new byte[len];
			
			Marshal.Copy(ptr, array, 0, len);
			return Encoding.UTF8.GetString(array);
		}
		
		// Memory Tracking
		#region Memory Tracking
		internal static IntPtr StringToHGlobalAnsi(string p)
		{
			IntPtr ptr = Marshal.StringToHGlobalAnsi(p);
			GBDiagnostics.MemoryTracker.StartTracking(ptr);
			return ptr;
		}
		
		internal static IntPtr AllocHGlobal(int size)
		{
			var alloc = Marshal.AllocHGlobal(size);
			GBDiagnostics.MemoryTracker.StartTracking(alloc);
			return alloc;
		}

		internal static void FreeHGlobal(IntPtr ptr)
		{
			GBDiagnostics.MemoryTracker.StopTracking(ptr);
			Marshal.FreeHGlobal(ptr);
		}

		internal static IntPtr AllocCoTaskMem(int size)
		{
			var alloc = Marshal.AllocCoTaskMem(size);
			GBDiagnostics.MemoryTracker.StartTracking(alloc);
			return alloc;
		}

		internal static void FreeCoTaskMem(IntPtr ptr)
		{
			GBDiagnostics.MemoryTracker.StopTracking(ptr);
			Marshal.FreeCoTaskMem(ptr);
		}
		#endregion //#region Memory Tracking
	}
	
}
#endif//
