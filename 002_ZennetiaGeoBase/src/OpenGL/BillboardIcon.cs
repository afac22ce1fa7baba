/*
 * Wraps one icon object that lives inside the native libgeobase.so library, reached through the
 * handle held in Instance. Each property accessor and Delete follows the same steps: declare the
 * status and message outputs, call one P/Invoke entry point with Instance, pass the status and
 * message to Internal.Error.HandleError, then return any value. The class stores no icon state of
 * its own, so every read goes to the library and every write reaches it at once. Most properties
 * can be read and written, Heading can only be written, and TextureID can only be read.
 */
using System;
using System.Runtime.InteropServices;

using Zennetia.GeoBase;

namespace Zennetia.GeoBase.OpenGL {
    /// <summary>
    /// Managed view over a native icon; the object is created elsewhere and handed in as a pointer,
    /// and its lifetime ends through Delete.
    /// </summary>
    internal class BillboardIcon {
        /// <summary>
        /// Opaque pointer to the native icon, passed as the first argument of every native call;
        /// readonly, so one wrapper always addresses the same native object.
        /// </summary>
        internal readonly IntPtr Instance;

        /// <summary>
        /// Takes the pointer as given without checking it; a zero pointer would only show up when
        /// the library is called.
        /// </summary>
        internal BillboardIcon (IntPtr instance) {
            Instance = instance;
        }


        /// <summary>
        /// Needs unsafe because the getter hands the native function the address of a local LatLon
        /// to fill.
        /// </summary>
        public unsafe LatLon Location {
            get {
                Internal.GBError error;
                IntPtr errorMessage;
                LatLon value;
		// The result comes back through the LatLon* argument instead of as a return value. Taking
		// &value of a stack local needs no fixed block, because locals do not move during the
		// call.
		_BillboardIcon_GetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (Instance, out error, out errorMessage, &value);
		// Runs before value is returned, so a status reported by the library is handled before the
		// caller sees a LatLon that may be unset.
		Internal.Error.HandleError (error, errorMessage);
                return value;
            }

            // The LatLon is passed by value, so the library gets its own copy of the struct.
            set {
                Internal.GBError error;
                IntPtr errorMessage;
		_BillboardIcon_SetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_value (Instance, out error, out errorMessage, value);
		Internal.Error.HandleError (error, errorMessage);
            }
        }


	/// <summary>
	/// Write-only: there is no getter and no native getter is declared, so the last heading set
	/// cannot be read back through this class.
	/// </summary>
	public LatLon Heading {
            set {
                Internal.GBError error;
                IntPtr errorMessage;
		// Takes a LatLon, just as Location does, and passes it by value.
		_BillboardIcon_SetHeading_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_value (Instance, out error, out errorMessage, value);
		Internal.Error.HandleError (error, errorMessage);
            }
        }


	/// <summary>
	/// Read-only here; no setter entry point exists for the texture id.
	/// </summary>
	public Int32 TextureID {
            get {
                Internal.GBError error;
                IntPtr errorMessage;
                // The id is the native function's return value, read before the status is checked.
                Int32 value = _BillboardIcon_GetTextureID_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (Instance, out error, out errorMessage);
                Internal.Error.HandleError (error, errorMessage);
                return value;
            }
        }


	/// <summary>
	/// The flag is read from the library on every access and is not cached.
	/// </summary>
	public Boolean IsVisible {
            get {
                Internal.GBError error;
                IntPtr errorMessage;
                Boolean value = _BillboardIcon_GetIsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (Instance, out error, out errorMessage);
                Internal.Error.HandleError (error, errorMessage);
                return value;
            }

            set {
                Internal.GBError error;
                IntPtr errorMessage;
		// A Boolean parameter in DllImport is marshalled as a 4-byte integer by default, so the
		// native side must take an int-sized bool.
		_BillboardIcon_SetIsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value (Instance, out error, out errorMessage, value);
		Internal.Error.HandleError (error, errorMessage);
            }
        }


	/// <summary>
	/// The offset is stored in the native object; reads and writes each cost one call across the
	/// boundary.
	/// </summary>
	public Single XOffset {
            get {
                Internal.GBError error;
                IntPtr errorMessage;
                Single value = _BillboardIcon_GetXOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (Instance, out error, out errorMessage);
                Internal.Error.HandleError (error, errorMessage);
                return value;
            }

            set {
                Internal.GBError error;
                IntPtr errorMessage;
		// Sends the Single value as a 32-bit float, the same type the matching getter returns.
		_BillboardIcon_SetXOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_xOffset (Instance, out error, out errorMessage, value);
		Internal.Error.HandleError (error, errorMessage);
            }
        }


	/// <summary>
	/// Works the same way as XOffset, but calls the YOffset entry points.
	/// </summary>
	public Single YOffset {
            get {
                Internal.GBError error;
                IntPtr errorMessage;
                Single value = _BillboardIcon_GetYOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (Instance, out error, out errorMessage);
                Internal.Error.HandleError (error, errorMessage);
                return value;
            }

            set {
                Internal.GBError error;
                IntPtr errorMessage;
		_BillboardIcon_SetYOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_yOffset (Instance, out error, out errorMessage, value);
		Internal.Error.HandleError (error, errorMessage);
            }
        }


	/// <summary>
	/// Width is a Single kept by the library; this wrapper adds no range check, so 0 or negative
	/// values are passed as they are.
	/// </summary>
	public Single Width {
            get {
                Internal.GBError error;
                IntPtr errorMessage;
                Single value = _BillboardIcon_GetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (Instance, out error, out errorMessage);
                Internal.Error.HandleError (error, errorMessage);
                return value;
            }

            set {
                Internal.GBError error;
                IntPtr errorMessage;
		_BillboardIcon_SetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_width (Instance, out error, out errorMessage, value);
		Internal.Error.HandleError (error, errorMessage);
            }
        }


	/// <summary>
	/// Height works like Width, with its own get and set entry points and the same lack of checks.
	/// </summary>
	public Single Height {
            get {
                Internal.GBError error;
                IntPtr errorMessage;
                Single value = _BillboardIcon_GetHeight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (Instance, out error, out errorMessage);
                Internal.Error.HandleError (error, errorMessage);
                return value;
            }

            set {
                Internal.GBError error;
                IntPtr errorMessage;
		_BillboardIcon_SetHeight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_height (Instance, out error, out errorMessage, value);
		Internal.Error.HandleError (error, errorMessage);
            }
        }


	/// <summary>
	/// Rotation is read and set as a Single with no conversion or normalisation on the managed
	/// side.
	/// </summary>
	public Single Rotation {
            get {
                Internal.GBError error;
                IntPtr errorMessage;
                Single value = _BillboardIcon_GetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (Instance, out error, out errorMessage);
                Internal.Error.HandleError (error, errorMessage);
                return value;
            }

            set {
                Internal.GBError error;
                IntPtr errorMessage;
		_BillboardIcon_SetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_rotation (Instance, out error, out errorMessage, value);
		Internal.Error.HandleError (error, errorMessage);
            }
        }


        /// <summary>
        /// With no EntryPoint given, each extern's method name is the exported symbol looked up in
        /// libgeobase.so, so renaming a method breaks the binding. Cdecl must match how the library
        /// exports these functions.
        /// </summary>
        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _BillboardIcon_SetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_value (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage, LatLon value);

        /// <summary>
        /// The result is declared as a pointer instead of an out parameter, so the caller provides
        /// the storage and the marshaller does not copy the struct.
        /// </summary>
        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern void _BillboardIcon_GetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage, LatLon* result);

        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _BillboardIcon_SetHeading_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_value (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage, LatLon value);

        /// <summary>
        /// Getters return their value directly and report failure through the two out parameters,
        /// which is why callers check the error after taking the return value.
        /// </summary>
        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 _BillboardIcon_GetTextureID_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _BillboardIcon_SetIsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage, Boolean value);

        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern Boolean _BillboardIcon_GetIsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _BillboardIcon_SetXOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_xOffset (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage, Single xOffset);

        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern Single _BillboardIcon_GetXOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _BillboardIcon_SetYOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_yOffset (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage, Single yOffset);

        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern Single _BillboardIcon_GetYOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _BillboardIcon_SetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_width (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage, Single width);

        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern Single _BillboardIcon_GetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _BillboardIcon_SetHeight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_height (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage, Single height);

        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern Single _BillboardIcon_GetHeight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _BillboardIcon_SetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_rotation (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage, Single rotation);

        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern Single _BillboardIcon_GetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage);

        /// <summary>
        /// This is the only entry point that acts on the native object's lifetime and not on one of
        /// its properties.
        /// </summary>
        [DllImport ("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _BillboardIcon_Delete (IntPtr instance, out Internal.GBError error, out IntPtr errorMessage);

        /// <summary>
        /// Every accessor above passes Instance to the library, so each one relies on the native
        /// object still existing; this method asks the library to delete that object.
        /// </summary>
        internal void Delete() {
            Internal.GBError error;
            IntPtr errorMessage;
            _BillboardIcon_Delete (Instance, out error, out errorMessage);
            // A failure during deletion reaches the same error handling as the property calls.
            Internal.Error.HandleError (error, errorMessage);
        }

    }
}
