/*
 * Wraps a circle object held in the native libgeobase.so library, exposing its radius, centre
 * location, fill and border styling and animation duration as C# properties. Each accessor calls
 * one Cdecl-imported native function with the stored handle, receives a GBError status and an
 * error-message pointer through out parameters, and hands both to Error.HandleError before
 * returning. A circle's lifetime runs in three steps: Create allocates the native object and
 * returns its raw handle, the constructor wraps that handle, and Delete releases it.
 */
using Zennetia.GeoBase.Internal;
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase.OpenGL
{
	internal class Circle
	{
		/// <summary>
		/// Handle to the native circle; it is readonly and Delete does not clear it, so it keeps
		/// its old value after the native object is released.
		/// </summary>
		internal readonly System.IntPtr Instance;

		/// <summary>
		/// Each import spells out its full parameter list in the native entry-point name, so a
		/// signature change on the native side means renaming the matching import here.
		/// </summary>
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern System.IntPtr _Circle_New0_out_GBError_error__out_IntPtr_errorMessage(out GBError error, out System.IntPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern void _Circle_SetRadius_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_value(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage, double value);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern double _Circle_GetRadius_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern void _Circle_SetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_location(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage, LatLon location);
		/// <summary>
		/// Unlike the other getters this import returns nothing and instead writes the LatLon into
		/// caller-supplied memory through a raw pointer, which is why it is declared unsafe.
		/// </summary>
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern unsafe void _Circle_GetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage, LatLon* result);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern void _Circle_SetBorderColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage, Color color);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern void _Circle_SetBorderSize_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_size(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage, float size);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern void _Circle_SetColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage, Color color);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern int _Circle_GetAnimationDuration_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern void _Circle_SetAnimationDuration_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_milliseconds(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage, int milliseconds);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern void _Circle_Delete(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage);

		/// <summary>
		/// Returns the bare native handle rather than a Circle, so the caller must pass it to the
		/// constructor to get a usable wrapper; Error.HandleError sees the status before the handle
		/// is returned.
		/// </summary>
		internal static System.IntPtr Create()
		{
			GBError error;
			System.IntPtr errorMessage;
			var result = _Circle_New0_out_GBError_error__out_IntPtr_errorMessage(out error, out errorMessage);
			Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// Stores the pointer without checking it, so a zero handle is accepted here and first
		/// reaches the native side on the next property access or Delete.
		/// </summary>
		internal Circle(System.IntPtr instance)
		{
			Instance = instance;
		}

		public double Radius
		{
			get
			{
				GBError error;
				System.IntPtr errorMessage;
				var result = _Circle_GetRadius_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}

			set
			{
				GBError error;
				System.IntPtr errorMessage;
				_Circle_SetRadius_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_value(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		public unsafe LatLon Location
		{
			get
			{
				GBError error;
				System.IntPtr errorMessage;
				LatLon result;
				// The address of the local result is taken so the native call fills it in place;
				// this compiles only because LatLon is an unmanaged struct, and a stack local
				// needs no pinning.
				_Circle_GetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage, &result);
				Error.HandleError(error, errorMessage);
				return result;
			}

			set
			{
				GBError error;
				System.IntPtr errorMessage;
				_Circle_SetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_location(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// BorderColor, BorderSize and Color are write-only because no native getter is imported
		/// for them, so their current values cannot be read back through this class.
		/// </summary>
		public Color BorderColor
		{
			set
			{
				GBError error;
				System.IntPtr errorMessage;
				_Circle_SetBorderColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		public float BorderSize
		{
			set
			{
				GBError error;
				System.IntPtr errorMessage;
				_Circle_SetBorderSize_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_size(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		public Color Color
		{
			set
			{
				GBError error;
				System.IntPtr errorMessage;
				_Circle_SetColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// Passed straight through as an int; the native parameter is named milliseconds, and
		/// nothing here checks the range, so a negative value reaches the native side unchanged.
		/// </summary>
		public int AnimationDuration
		{
			get
			{
				GBError error;
				System.IntPtr errorMessage;
				var result = _Circle_GetAnimationDuration_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}

			set
			{
				GBError error;
				System.IntPtr errorMessage;
				_Circle_SetAnimationDuration_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_milliseconds(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// Releases the native circle; Instance keeps its value afterwards, so no property should
		/// be used on this object after Delete.
		/// </summary>
		internal void Delete()
		{
			GBError error;
			System.IntPtr errorMessage;
			_Circle_Delete(Instance, out error, out errorMessage);
			Error.HandleError(error, errorMessage);
		}
	}
}
