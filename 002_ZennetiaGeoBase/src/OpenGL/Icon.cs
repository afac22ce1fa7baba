/*
 * Wraps a map icon held in the native libgeobase.so library, exposing draggability, location,
 * size, heading and visibility as properties, plus the texture ID it was created with. Each
 * accessor forwards the stored handle to one Cdecl-imported native function, collects a GBError
 * status and a message pointer through out parameters, and passes both to Error.HandleError before
 * returning. Its lifetime has three steps: Create makes the native object from a texture ID and
 * returns the raw handle, the constructor wraps that handle, and Delete frees it.
 */
using Zennetia.GeoBase.Internal;
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase.OpenGL
{
	internal class Icon
	{
		/// <summary>
		/// Native handle to the icon; readonly, and Delete leaves it unchanged.
		/// </summary>
		internal readonly System.IntPtr Instance;

		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern System.IntPtr _Icon_New0_out_GBError_error__out_IntPtr_errorMessage__int_textureID(out GBError error, out System.IntPtr errorMessage, int textureID);
		/// <summary>
		/// With no MarshalAs attribute the runtime marshals bool as a 4-byte integer by default, so
		/// the IsDraggable and IsVisible imports exchange a 4-byte value with the native side, zero
		/// meaning false.
		/// </summary>
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern void _Icon_SetIsDraggable_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage, bool value);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern void _Icon_SetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_value(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage, LatLon value);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern void _Icon_SetSize_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_value(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage, int value);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern int _Icon_GetTextureID_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern int _Icon_GetSize_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern double _Icon_GetHeading_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern void _Icon_SetHeading_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_value(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage, double value);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern void _Icon_SetIsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage, bool value);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern bool _Icon_GetIsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		static extern void _Icon_Delete(System.IntPtr instance, out GBError error, out System.IntPtr errorMessage);

		/// <summary>
		/// The texture ID is fixed at creation: TextureID has only a getter, so a different texture
		/// needs a new icon made through Create. The handle is returned unwrapped and must be
		/// passed to the constructor.
		/// </summary>
		internal static System.IntPtr Create(int textureID)
		{
			GBError error;
			System.IntPtr errorMessage;
			var result = _Icon_New0_out_GBError_error__out_IntPtr_errorMessage__int_textureID(out error, out errorMessage, textureID);
			Error.HandleError(error, errorMessage);
			return result;
		}

		internal Icon(System.IntPtr instance)
		{
			Instance = instance;
		}

		/// <summary>
		/// IsDraggable and Location are write-only since no native getter is imported for them, so
		/// an icon's current location cannot be read back through this class.
		/// </summary>
		public bool IsDraggable
		{
			set
			{
				GBError error;
				System.IntPtr errorMessage;
				_Icon_SetIsDraggable_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		public LatLon Location
		{
			set
			{
				GBError error;
				System.IntPtr errorMessage;
				_Icon_SetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_value(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// Passed through unchanged as an int; nothing here checks the range, so zero or negative
		/// sizes reach the native side as given.
		/// </summary>
		public int Size
		{
			get
			{
				GBError error;
				System.IntPtr errorMessage;
				var result = _Icon_GetSize_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}

			set
			{
				GBError error;
				System.IntPtr errorMessage;
				_Icon_SetSize_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_value(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		public int TextureID
		{
			get
			{
				GBError error;
				System.IntPtr errorMessage;
				var result = _Icon_GetTextureID_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
		}

		/// <summary>
		/// Heading is passed as a double with no normalisation in this class, so setting 370 sends
		/// 370 to the native side rather than 10.
		/// </summary>
		public double Heading
		{
			get
			{
				GBError error;
				System.IntPtr errorMessage;
				var result = _Icon_GetHeading_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}

			set
			{
				GBError error;
				System.IntPtr errorMessage;
				_Icon_SetHeading_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_value(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		public bool IsVisible
		{
			get
			{
				GBError error;
				System.IntPtr errorMessage;
				// The native 4-byte result is converted to a C# bool by the marshaller, then the
				// status is handled before the value is returned.
				var result = _Icon_GetIsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}

			set
			{
				GBError error;
				System.IntPtr errorMessage;
				_Icon_SetIsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// Frees the native icon; because Instance is not reset, calling any member afterwards
		/// would pass the released handle to the native side.
		/// </summary>
		internal void Delete()
		{
			GBError error;
			System.IntPtr errorMessage;
			_Icon_Delete(Instance, out error, out errorMessage);
			Error.HandleError(error, errorMessage);
		}
	}
}
