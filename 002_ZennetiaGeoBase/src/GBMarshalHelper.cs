using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Marshalling between the managed code and the native library. Partial: each area keeps its
	/// structs and helpers in its own GBMarshalHelper.*.cs file; this one holds start-up.
	/// </summary>
	internal partial class GBMarshalHelper
	{
		/// <summary>
		/// Called by the native library to put the managed stack (UTF-8, NUL-terminated, cut to
		/// size) into its buffer, for its error reports.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void ExtractStackDelegate(IntPtr buffer, int size);

		/// <summary>
		/// Kept in a static field so that the delegate outlives the native pointer to it.
		/// </summary>
		static ExtractStackDelegate _stackExtractor;

		internal static void InitStackExtractor()
		{
			_stackExtractor = ExtractStack;
			GBInterop.RegisterStackExtractor(_stackExtractor);
		}

		static void ExtractStack(IntPtr buffer, int size)
		{
			if (size <= 0)
				return;
			byte[] stack = Encoding.UTF8.GetBytes(Environment.StackTrace);
			int count = Math.Min(stack.Length, size - 1);
			Marshal.Copy(stack, 0, buffer, count);
			Marshal.WriteByte(buffer, count, 0);
		}
	}
}
