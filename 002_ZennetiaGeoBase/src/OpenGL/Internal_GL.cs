/*
 * Wraps two native objects from libgeobase.so, a drawable route line and an icon image, as thin
 * managed handles over P/Invoke entry points. Both classes follow the same lifecycle: the static
 * Create calls the native constructor and returns a raw pointer, the caller wraps that pointer
 * with the instance constructor, uses the properties and methods, and finally calls Delete. Every
 * wrapper declares an error code and a message pointer, lets the native function fill both through
 * out parameters, and hands them to Error.HandleError before returning anything. The only managed
 * state is the native handle each instance stores.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;
namespace Zennetia.GeoBase.OpenGL
{
    /// <summary>
    /// Managed view of one native route object. Geometry and styling live natively, so Instance is
    /// the only field, and most properties have only a setter because only setter entry points are
    /// imported.
    /// </summary>
    internal class RoutePath
    {
        /// <summary>
        /// Every import uses Cdecl and SetLastError = false, so no OS error code is captured.
        /// Failure is reported only through the GBError and message out parameters that every entry
        /// point declares.
        /// </summary>
        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr _RoutePath_New0_out_GBError_error__out_IntPtr_errorMessage__float_pixelRatio(out GBError error, out IntPtr errorMessage, float pixelRatio);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _RoutePath_Clear_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

        /// <summary>
        /// Takes a raw pointer and an element count rather than a managed array, so the caller must
        /// keep the LatLon buffer pinned for the whole call; the Path setter does this with fixed.
        /// </summary>
        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _RoutePath_SetPath_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count(IntPtr instance, out GBError error, out IntPtr errorMessage, IntPtr ptr, int count);

        /// <summary>
        /// Both coordinates are passed by value, so native code receives copies and never points
        /// into managed memory.
        /// </summary>
        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _RoutePath_SetInferredSegment_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_start__LatLon_end(IntPtr instance, out GBError error, out IntPtr errorMessage, LatLon start, LatLon end);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _RoutePath_ClearInferredSegment_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern float _RoutePath_GetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _RoutePath_SetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_value(IntPtr instance, out GBError error, out IntPtr errorMessage, float value);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern float _RoutePath_GetOutlineWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _RoutePath_SetOutlineWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_value(IntPtr instance, out GBError error, out IntPtr errorMessage, float value);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _RoutePath_SetColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_value(IntPtr instance, out GBError error, out IntPtr errorMessage, Color value);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _RoutePath_SetOutlineColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_value(IntPtr instance, out GBError error, out IntPtr errorMessage, Color value);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _RoutePath_SetTurnArrow_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_turn(IntPtr instance, out GBError error, out IntPtr errorMessage, LatLon turn);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _RoutePath_SetTurnArrowColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_value(IntPtr instance, out GBError error, out IntPtr errorMessage, Color value);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _RoutePath_SetTurnArrowOutlineColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_value(IntPtr instance, out GBError error, out IntPtr errorMessage, Color value);

        /// <summary>
        /// The destructor entry point keeps the same error out parameters as the others, so release
        /// failures are reported the same way.
        /// </summary>
        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _RoutePath_Delete(IntPtr instance, out GBError error, out IntPtr errorMessage);

        /// <summary>
        /// Builds the native object and returns its handle without wrapping it. The result must be
        /// passed to the RoutePath constructor before use and later released with Delete.
        /// pixelRatio is forwarded unchanged.
        /// </summary>
        internal static IntPtr Create(float pixelRatio)
        {
            GBError error;
            IntPtr errorMessage_ptr;
            var obj = _RoutePath_New0_out_GBError_error__out_IntPtr_errorMessage__float_pixelRatio(out error, out errorMessage_ptr, pixelRatio);
            // Runs after the native call returns, with whatever the native side wrote to error and
            // the message pointer; obj is returned only if HandleError returns normally.
            Error.HandleError(error, errorMessage_ptr);
            return obj;
        }

        /// <summary>
        /// Handle passed as the first argument of every instance call. Being readonly, it binds
        /// this wrapper to one native object for its whole life.
        /// </summary>
        internal readonly IntPtr Instance;

        /// <summary>
        /// Stores the handle without checking it, so a zero pointer is accepted here and first
        /// reaches native code on the next property or method call.
        /// </summary>
        internal RoutePath(IntPtr instance)
        {
            Instance = instance;
        }

        /// <summary>
        /// Write-only: the point list is sent to native code and cannot be read back through this
        /// class.
        /// </summary>
        public LatLon[] Path
        {
            set
            {
                GBError error;
                IntPtr errorMessage_ptr;
                // fixed pins the array so the garbage collector cannot move it while native code
                // reads it. The native call sits inside the fixed block because value_ptr is only
                // valid there.
                unsafe {
                    // For an empty array fixed yields a zero pointer, so native code gets
                    // IntPtr.Zero with count 0. For a null array, value.Length throws
                    // NullReferenceException before the native call is made.
                    fixed (LatLon* value_ptr = value) {
                        // count is the number of LatLon elements, not bytes: a three-point path
                        // passes 3. fixed requires LatLon to be an unmanaged type, so native code
                        // reads the elements in their in-memory layout.
                        _RoutePath_SetPath_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count(Instance, out error, out errorMessage_ptr, new IntPtr(value_ptr), value.Length);
                    }
                }
                // Runs after the fixed block has ended, so the array is already unpinned when the
                // error is handled.
                Error.HandleError(error, errorMessage_ptr);
            }
        }

        /// <summary>
        /// Width and OutlineWidth are the only readable RoutePath properties. Each get and each set
        /// is its own native round trip, so reading Width twice calls native code twice.
        /// </summary>
        public float Width
        {
            get
            {
                GBError error;
                IntPtr errorMessage_ptr;
                // The float result is held in obj until HandleError has run, so a reported error
                // is handled before any value reaches the caller.
                var obj = _RoutePath_GetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage_ptr);
                Error.HandleError(error, errorMessage_ptr);
                return obj;
            }
            set
            {
                GBError error;
                IntPtr errorMessage_ptr;
                _RoutePath_SetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_value(Instance, out error, out errorMessage_ptr, value);
                Error.HandleError(error, errorMessage_ptr);
            }
        }

        /// <summary>
        /// Same get and set pattern as Width, against the outline-width entry points; the managed
        /// side applies no range checks to the value.
        /// </summary>
        public float OutlineWidth
        {
            get
            {
                GBError error;
                IntPtr errorMessage_ptr;
                var obj = _RoutePath_GetOutlineWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage_ptr);
                Error.HandleError(error, errorMessage_ptr);
                return obj;
            }
            set
            {
                GBError error;
                IntPtr errorMessage_ptr;
                _RoutePath_SetOutlineWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_value(Instance, out error, out errorMessage_ptr, value);
                Error.HandleError(error, errorMessage_ptr);
            }
        }

        /// <summary>
        /// Color is passed to native code by value. With no getter, a caller that needs the current
        /// color must keep its own copy.
        /// </summary>
        public Color Color
        {
            set
            {
                GBError error;
                IntPtr errorMessage_ptr;
                _RoutePath_SetColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_value(Instance, out error, out errorMessage_ptr, value);
                Error.HandleError(error, errorMessage_ptr);
            }
        }

        /// <summary>
        /// Same by-value pattern as Color, for the outline color.
        /// </summary>
        public Color OutlineColor
        {
            set
            {
                GBError error;
                IntPtr errorMessage_ptr;
                _RoutePath_SetOutlineColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_value(Instance, out error, out errorMessage_ptr, value);
                Error.HandleError(error, errorMessage_ptr);
            }
        }

        /// <summary>
        /// Sends a single LatLon for the turn arrow by value. The value cannot be read back, so
        /// callers track it themselves.
        /// </summary>
        public LatLon TurnArrow
        {
            set
            {
                GBError error;
                IntPtr errorMessage_ptr;
                _RoutePath_SetTurnArrow_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_turn(Instance, out error, out errorMessage_ptr, value);
                Error.HandleError(error, errorMessage_ptr);
            }
        }

        /// <summary>
        /// The two turn-arrow color setters repeat the Color pattern with their own entry points.
        /// </summary>
        public Color TurnArrowColor
        {
            set
            {
                GBError error;
                IntPtr errorMessage_ptr;
                _RoutePath_SetTurnArrowColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_value(Instance, out error, out errorMessage_ptr, value);
                Error.HandleError(error, errorMessage_ptr);
            }
        }

        public Color TurnArrowOutlineColor
        {
            set
            {
                GBError error;
                IntPtr errorMessage_ptr;
                _RoutePath_SetTurnArrowOutlineColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_value(Instance, out error, out errorMessage_ptr, value);
                Error.HandleError(error, errorMessage_ptr);
            }
        }

        /// <summary>
        /// Passes only the handle. What gets reset is decided by native code, and errors are routed
        /// through HandleError like every other call.
        /// </summary>
        public void Clear()
        {
            GBError error;
            IntPtr errorMessage_ptr;
            _RoutePath_Clear_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage_ptr);
            Error.HandleError(error, errorMessage_ptr);
        }

        /// <summary>
        /// start and end are copied into the call. ClearInferredSegment is the matching call that
        /// takes no coordinates.
        /// </summary>
        public void SetInferredSegment(LatLon start, LatLon end)
        {
            GBError error;
            IntPtr errorMessage_ptr;
            _RoutePath_SetInferredSegment_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_start__LatLon_end(Instance, out error, out errorMessage_ptr, start, end);
            Error.HandleError(error, errorMessage_ptr);
        }

        /// <summary>
        /// Needs no arguments beyond the handle; it follows the same error pattern as
        /// SetInferredSegment.
        /// </summary>
        public void ClearInferredSegment()
        {
            GBError error;
            IntPtr errorMessage_ptr;
            _RoutePath_ClearInferredSegment_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage_ptr);
            Error.HandleError(error, errorMessage_ptr);
        }

        /// <summary>
        /// Last step of the Create, constructor, use, Delete sequence for a route; it passes the
        /// stored handle to the native destructor.
        /// </summary>
        internal void Delete()
        {
            GBError error;
            IntPtr errorMessage_ptr;
            _RoutePath_Delete(Instance, out error, out errorMessage_ptr);
            Error.HandleError(error, errorMessage_ptr);
        }
    }

    /// <summary>
    /// Managed handle for a native icon created from a path string. Unlike RoutePath, every
    /// property here has both a getter and a setter, each a separate native call.
    /// </summary>
    internal class IconImage
    {
        /// <summary>
        /// The string parameter is marshalled with the default DllImport string rules into a
        /// temporary null-terminated native buffer that lasts only for this call.
        /// </summary>
        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr _IconImage_New0_out_GBError_error__out_IntPtr_errorMessage__string_path(out GBError error, out IntPtr errorMessage, string path);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern float _IconImage_GetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _IconImage_SetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_width(IntPtr instance, out GBError error, out IntPtr errorMessage, float width);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern float _IconImage_GetHeight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _IconImage_SetHeight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_height(IntPtr instance, out GBError error, out IntPtr errorMessage, float height);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern float _IconImage_GetXOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _IconImage_SetXOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_xOffset(IntPtr instance, out GBError error, out IntPtr errorMessage, float xOffset);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern float _IconImage_GetYOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _IconImage_SetYOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_yOffset(IntPtr instance, out GBError error, out IntPtr errorMessage, float yOffset);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern float _IconImage_GetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _IconImage_SetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_rotation(IntPtr instance, out GBError error, out IntPtr errorMessage, float rotation);

        [DllImport ("libgeobase.so", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        private static extern void _IconImage_Delete(IntPtr instance, out GBError error, out IntPtr errorMessage);

        /// <summary>
        /// Returns the raw handle without wrapping it. A null path reaches native code as a null
        /// pointer, since the string marshaller passes null that way.
        /// </summary>
        internal static IntPtr Create(string path)
        {
            GBError error;
            IntPtr errorMessage_ptr;
            // The error out parameters come first and the path last, matching the order in the
            // import declaration.
            var obj = _IconImage_New0_out_GBError_error__out_IntPtr_errorMessage__string_path(out error, out errorMessage_ptr, path);
            Error.HandleError(error, errorMessage_ptr);
            return obj;
        }

        /// <summary>
        /// Same role as RoutePath.Instance: the only state kept on the managed side, bound to one
        /// native icon.
        /// </summary>
        internal readonly IntPtr Instance;

        /// <summary>
        /// Like the RoutePath constructor, it accepts any pointer, including zero, without
        /// validation.
        /// </summary>
        internal IconImage(IntPtr instance)
        {
            Instance = instance;
        }

        /// <summary>
        /// Size values go to and from native code unchanged; the managed side applies no unit
        /// conversion or range check.
        /// </summary>
        public float Width
        {
            get
            {
                GBError error;
                IntPtr errorMessage_ptr;
                var obj = _IconImage_GetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage_ptr);
                Error.HandleError(error, errorMessage_ptr);
                return obj;
            }
            set
            {
                GBError error;
                IntPtr errorMessage_ptr;
                _IconImage_SetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_width(Instance, out error, out errorMessage_ptr, value);
                Error.HandleError(error, errorMessage_ptr);
            }
        }

        /// <summary>
        /// Height follows exactly the same two-call pattern as Width, against its own entry points.
        /// </summary>
        public float Height
        {
            get
            {
                GBError error;
                IntPtr errorMessage_ptr;
                var obj = _IconImage_GetHeight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage_ptr);
                Error.HandleError(error, errorMessage_ptr);
                return obj;
            }
            set
            {
                GBError error;
                IntPtr errorMessage_ptr;
                _IconImage_SetHeight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_height(Instance, out error, out errorMessage_ptr, value);
                Error.HandleError(error, errorMessage_ptr);
            }
        }

        /// <summary>
        /// XOffset and YOffset are independent native values. Setting one issues a single call and
        /// leaves the other untouched.
        /// </summary>
        public float XOffset
        {
            get
            {
                GBError error;
                IntPtr errorMessage_ptr;
                var obj = _IconImage_GetXOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage_ptr);
                Error.HandleError(error, errorMessage_ptr);
                return obj;
            }
            set
            {
                GBError error;
                IntPtr errorMessage_ptr;
                _IconImage_SetXOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_xOffset(Instance, out error, out errorMessage_ptr, value);
                Error.HandleError(error, errorMessage_ptr);
            }
        }

        /// <summary>
        /// Same get and set pattern as XOffset, for the vertical offset.
        /// </summary>
        public float YOffset
        {
            get
            {
                GBError error;
                IntPtr errorMessage_ptr;
                var obj = _IconImage_GetYOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage_ptr);
                Error.HandleError(error, errorMessage_ptr);
                return obj;
            }
            set
            {
                GBError error;
                IntPtr errorMessage_ptr;
                _IconImage_SetYOffset_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_yOffset(Instance, out error, out errorMessage_ptr, value);
                Error.HandleError(error, errorMessage_ptr);
            }
        }

        /// <summary>
        /// Rotation is passed through as a raw float. Any interpretation, such as units or
        /// wrap-around, happens natively.
        /// </summary>
        public float Rotation
        {
            get
            {
                GBError error;
                IntPtr errorMessage_ptr;
                var obj = _IconImage_GetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage_ptr);
                Error.HandleError(error, errorMessage_ptr);
                return obj;
            }
            set
            {
                GBError error;
                IntPtr errorMessage_ptr;
                _IconImage_SetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_rotation(Instance, out error, out errorMessage_ptr, value);
                Error.HandleError(error, errorMessage_ptr);
            }
        }

        /// <summary>
        /// Ends the icon's lifecycle by passing the stored handle to the native destructor, with
        /// errors reported through HandleError as in every other call.
        /// </summary>
        internal void Delete()
        {
            GBError error;
            IntPtr errorMessage_ptr;
            _IconImage_Delete(Instance, out error, out errorMessage_ptr);
            Error.HandleError(error, errorMessage_ptr);
        }
    }
}
