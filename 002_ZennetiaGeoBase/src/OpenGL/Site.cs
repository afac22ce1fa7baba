/*
 * Wraps a native site object from libgeobase.so in managed properties and methods through
 * P/Invoke. Create asks the native library for a new object and returns its raw handle, and a Site
 * built around that handle passes it as the first argument to every later call. Each accessor
 * follows the same steps: declare an error code and a message pointer, make one native call that
 * fills both, then hand them to Error.HandleError before returning any result. Point arrays are
 * pinned for the length of the call, and colors are read back through the address of a local. No
 * value is cached on the managed side, and the native object is released only when Delete is
 * called.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;
using NativeStringPtr = System.IntPtr;

namespace Zennetia.GeoBase.OpenGL
{
	/// <summary>
	/// The class holds no state of its own beyond the handle. Each getter and setter is a separate
	/// native round trip, so reading a property right after setting it returns whatever the native
	/// side reports, not a managed copy.
	/// </summary>
	internal class Site
	{
		
		/// <summary>
		/// This is the native handle that every call below passes as its first argument. It is
		/// assigned once in the constructor and never changed or checked. The same value stays here
		/// after Delete has released the native object.
		/// </summary>
		internal readonly IntPtr Instance;
		/// <summary>
		/// Every import uses the Cdecl calling convention and names its entry point explicitly, and
		/// each long name encodes the parameter list. If the string does not exactly match a symbol
		/// exported by libgeobase.so, the runtime throws EntryPointNotFoundException on the first
		/// call rather than at load time. Each import takes the error code and the message pointer
		/// as out parameters, and the native side fills both on every call.
		/// </summary>
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_New0_out_GBError_error__out_IntPtr_errorMessage")]
		static extern IntPtr _Site_New0_out_GBError_error__out_IntPtr_errorMessage(out GBError error, out NativeStringPtr errorMessage);
		/// <summary>
		/// The geometry is passed as a bare address plus an element count instead of a marshalled
		/// array. The count is the number of LatLon items, not a byte size, so the native side must
		/// use the same LatLon layout to step through the points.
		/// </summary>
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetGeometry_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count")]
		static extern void _Site_SetGeometry_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, IntPtr ptr, int count);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetCircle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_location__double_radius")]
		static extern void _Site_SetCircle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_location__double_radius(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, LatLon location, double radius);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_AddGate_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_image__LatLon_location")]
		static extern void _Site_AddGate_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_image__LatLon_location(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, IntPtr image, LatLon location);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_AddGateWithHeading_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_image__LatLon_location__double_heading")]
		static extern void _Site_AddGateWithHeading_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_image__LatLon_location__double_heading(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, IntPtr image, LatLon location, double heading);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_AddEntryPaths_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count")]
		static extern void _Site_AddEntryPaths_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, IntPtr ptr, int count);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_AddDeparturePaths_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count")]
		static extern void _Site_AddDeparturePaths_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, IntPtr ptr, int count);
		/// <summary>
		/// The bool parameters and return values here use the default P/Invoke bool marshalling, a
		/// four-byte integer in which any nonzero value means true.
		/// </summary>
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetGeometryVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible")]
		static extern void _Site_SetGeometryVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, bool isVisible);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetGeometryVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		static extern bool _Site_GetGeometryVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetDeparturePathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible")]
		static extern void _Site_SetDeparturePathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, bool isVisible);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetDeparturePathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		static extern bool _Site_GetDeparturePathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetEntryPathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible")]
		static extern void _Site_SetEntryPathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, bool isVisible);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetEntryPathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		static extern bool _Site_GetEntryPathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetGateVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible")]
		static extern void _Site_SetGateVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, bool isVisible);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetGateVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		static extern bool _Site_GetGateVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetDeparturePathColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color")]
		static extern void _Site_SetDeparturePathColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, Color color);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetDeparturePathBackgroundColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color")]
		static extern void _Site_SetDeparturePathBackgroundColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, Color color);
		/// <summary>
		/// Color getters do not return the struct. They take a pointer to caller-owned storage that
		/// the native call writes into, which is why these imports are declared unsafe.
		/// </summary>
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetDeparturePathColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		unsafe static extern void _Site_GetDeparturePathColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, Color* result);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetDeparturePathBackgroundColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		unsafe static extern void _Site_GetDeparturePathBackgroundColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, Color* result);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetEntryPathColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color")]
		static extern void _Site_SetEntryPathColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, Color color);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetEntryPathBackgroundColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color")]
		static extern void _Site_SetEntryPathBackgroundColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, Color color);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetEntryPathColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		unsafe static extern void _Site_GetEntryPathColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, Color* result);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetEntryPathBackgroundColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		unsafe static extern void _Site_GetEntryPathBackgroundColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, Color* result);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetStreetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width")]
		static extern void _Site_SetStreetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, int width);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetStreetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		static extern int _Site_GetStreetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetStreetOutlineWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width")]
		static extern void _Site_SetStreetOutlineWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, int width);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetStreetOutlineWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		static extern int _Site_GetStreetOutlineWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetBorderColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color")]
		static extern void _Site_SetBorderColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, Color color);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetFillColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color")]
		static extern void _Site_SetFillColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, Color color);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetFillColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		unsafe static extern void _Site_GetFillColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, Color* result);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetBorderColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		unsafe static extern void _Site_GetBorderColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, Color* result);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetBorderWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		static extern int _Site_GetBorderWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_SetBorderWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width")]
		static extern void _Site_SetBorderWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width(IntPtr instance, out GBError error, out NativeStringPtr errorMessage, int width);
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_IsCircleType_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		static extern bool _Site_IsCircleType_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage);
		/// <summary>
		/// Returns a raw handle rather than a managed object. The Circle property wraps that handle
		/// itself.
		/// </summary>
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_GetCircle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage")]
		static extern IntPtr _Site_GetCircle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out NativeStringPtr errorMessage);
		/// <summary>
		/// Unlike the other imports, this one uses a short entry-point name, and it follows the
		/// same error-reporting convention.
		/// </summary>
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl,  EntryPoint = "_Site_Delete")]
		static extern void _Site_Delete(IntPtr instance, out GBError error, out NativeStringPtr errorMessage);		static internal IntPtr Create()
		{
			// Returns only the raw handle, not a Site, so a caller wraps it with the constructor
			// below. The error out-values are read only after the native call has returned.
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			var __result = _Site_New0_out_GBError_error__out_IntPtr_errorMessage(out __error, out __errorMessagePtr);
			// This runs before the return, so HandleError sees the error code and message before
			// the handle reaches the caller.
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		internal Site(IntPtr instance)
		{
			// The handle is stored without any validation, and creating a Site does not allocate
			// anything native. Releasing the native object is left to Delete.
			Instance = instance;
			
		}

		/// <summary>
		/// This property has a setter only, so the geometry can be replaced but not read back
		/// through this class.
		/// </summary>
		public LatLon[] Geometry
		{
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			unsafe
			{
				// Pinning stops the garbage collector from moving the array while the native call
				// reads it. For an empty array, C# sets the pinned pointer to null, so zero points
				// go out as IntPtr.Zero with a count of 0. For a null array, value.Length throws
				// NullReferenceException before the native call is made.
				fixed(void* valueP = value)
				{
					// The address is valid only until the fixed block ends. The native side can
					// read the points during this call, but if it keeps the pointer for later use,
					// it will point at memory that may have moved.
					_Site_SetGeometry_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count(Instance, out __error, out __errorMessagePtr, (IntPtr)valueP, value.Length);
				
				}
			}
			// This call comes after the fixed block, so the array is no longer pinned when errors
			// are handled. The out parameters guarantee that both values are assigned by this
			// point.
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// The getter and the setter each make their own native call. Setting true and then reading
		/// back returns the native object's current state, not a stored copy.
		/// </summary>
		public bool GeometryVisibility
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			var __result = _Site_GetGeometryVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr);
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			_Site_SetGeometryVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible(Instance, out __error, out __errorMessagePtr, value);
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// Follows the same pattern as GeometryVisibility, using the departure-path entry points.
		/// </summary>
		public bool DeparturePathVisibility
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			var __result = _Site_GetDeparturePathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr);
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			_Site_SetDeparturePathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible(Instance, out __error, out __errorMessagePtr, value);
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// Follows the same pattern as GeometryVisibility, using the entry-path entry points.
		/// </summary>
		public bool EntryPathVisibility
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			var __result = _Site_GetEntryPathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr);
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			_Site_SetEntryPathVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible(Instance, out __error, out __errorMessagePtr, value);
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// Follows the same pattern as GeometryVisibility, using the gate entry points.
		/// </summary>
		public bool GateVisibility
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			var __result = _Site_GetGateVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr);
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			_Site_SetGateVisibility_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_isVisible(Instance, out __error, out __errorMessagePtr, value);
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// The getter does not take a Color as a return value; it passes the address of a local for
		/// the native side to fill. The setter passes the struct by value.
		/// </summary>
		public Color DeparturePathColor
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			// Left unassigned on purpose. In C#, taking its address below counts as an assignment,
			// so the compiler accepts returning it afterwards.
			Color __result;
			unsafe
			{
				// The local lives on the stack and cannot be moved by the garbage collector, so it
				// needs no fixed block, unlike the point arrays.
				_Site_GetDeparturePathColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr, &__result);
			
			}
			// This runs after the write, so whatever color value the native side left in the local
			// is still returned if HandleError returns normally.
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			_Site_SetDeparturePathColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(Instance, out __error, out __errorMessagePtr, value);
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// Works like DeparturePathColor but uses the background-color entry points.
		/// </summary>
		public Color DeparturePathBackgroundColor
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			Color __result;
			unsafe
			{
				_Site_GetDeparturePathBackgroundColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr, &__result);
			
			}
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			_Site_SetDeparturePathBackgroundColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(Instance, out __error, out __errorMessagePtr, value);
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// Works like DeparturePathColor, applied to the entry paths.
		/// </summary>
		public Color EntryPathColor
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			Color __result;
			unsafe
			{
				_Site_GetEntryPathColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr, &__result);
			
			}
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			_Site_SetEntryPathColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(Instance, out __error, out __errorMessagePtr, value);
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// Works like DeparturePathBackgroundColor, applied to the entry paths.
		/// </summary>
		public Color EntryPathBackgroundColor
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			Color __result;
			unsafe
			{
				_Site_GetEntryPathBackgroundColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr, &__result);
			
			}
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			_Site_SetEntryPathBackgroundColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(Instance, out __error, out __errorMessagePtr, value);
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// The width is passed to the native side unchanged. Nothing on the managed side checks its
		/// range, so zero or negative values reach the native call as given.
		/// </summary>
		public int StreetWidth
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			var __result = _Site_GetStreetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr);
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			_Site_SetStreetWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width(Instance, out __error, out __errorMessagePtr, value);
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// Works like StreetWidth, using the outline-width entry points, with no range check here.
		/// </summary>
		public int StreetOutlineWidth
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			var __result = _Site_GetStreetOutlineWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr);
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			_Site_SetStreetOutlineWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width(Instance, out __error, out __errorMessagePtr, value);
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// Works like the other color properties: the getter fills a stack local through its
		/// address, and the setter passes the struct by value.
		/// </summary>
		public Color BorderColor
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			Color __result;
			unsafe
			{
				_Site_GetBorderColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr, &__result);
			
			}
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			_Site_SetBorderColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(Instance, out __error, out __errorMessagePtr, value);
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// Works like BorderColor, using the fill-color entry points.
		/// </summary>
		public Color FillColor
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			Color __result;
			unsafe
			{
				_Site_GetFillColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr, &__result);
			
			}
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			_Site_SetFillColor_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Color_color(Instance, out __error, out __errorMessagePtr, value);
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// Works like StreetWidth. In the imports, the getter and setter are declared in the
		/// reverse order, but they are used in the usual way.
		/// </summary>
		public int BorderWidth
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			var __result = _Site_GetBorderWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr);
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		set {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			_Site_SetBorderWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width(Instance, out __error, out __errorMessagePtr, value);
			Error.HandleError(__error,__errorMessagePtr);

		}		
		}

		/// <summary>
		/// This property has a getter only; the circle is set through SetCircle. The getter does
		/// not consult IsCircleType first, so what it returns for a non-circle site depends on the
		/// native side.
		/// </summary>
		public Circle Circle
		{
		get {
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			// Every read makes a new Circle wrapper around the returned handle, so two reads give
			// two distinct managed objects. The wrapper is built before HandleError runs.
			var __result = new Circle(_Site_GetCircle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr));
			Error.HandleError(__error,__errorMessagePtr);

			return __result;
		}		
		}

		/// <summary>
		/// The location struct and the radius are passed by value and unchanged. No unit or range
		/// is applied on the managed side.
		/// </summary>
		public void SetCircle (LatLon location, double radius)
		{
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			 _Site_SetCircle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_location__double_radius(Instance, out __error, out __errorMessagePtr, location, radius);
			Error.HandleError(__error,__errorMessagePtr);
		}

		/// <summary>
		/// Only the image's native handle is sent. If image is null, reading image.Instance throws
		/// NullReferenceException before any native call is made.
		/// </summary>
		public void AddGate (IconImage image, LatLon location)
		{
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			 _Site_AddGate_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_image__LatLon_location(Instance, out __error, out __errorMessagePtr, image.Instance, location);
			Error.HandleError(__error,__errorMessagePtr);
		}

		/// <summary>
		/// Works like AddGate, with the heading passed through unchanged as a double.
		/// </summary>
		public void AddGateWithHeading (IconImage image, LatLon location, double heading)
		{
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			 _Site_AddGateWithHeading_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_image__LatLon_location__double_heading(Instance, out __error, out __errorMessagePtr, image.Instance, location, heading);
			Error.HandleError(__error,__errorMessagePtr);
		}

		/// <summary>
		/// Pins the array like the Geometry setter does. An empty array sends a null pointer with a
		/// count of 0, and a null array throws on points.Length before the call. new
		/// IntPtr(pointsP) gives the same value as the cast used in Geometry.
		/// </summary>
		public void AddEntryPaths (LatLon[] points)
		{
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			unsafe
			{
				fixed(void* pointsP = points)
				{
					_Site_AddEntryPaths_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count(Instance, out __error, out __errorMessagePtr, new IntPtr(pointsP), points.Length);
				}
			}
			Error.HandleError(__error,__errorMessagePtr);
		}

		/// <summary>
		/// Mirrors AddEntryPaths, with the same pinning and the same empty and null cases, but
		/// calls the departure-path entry point.
		/// </summary>
		public void AddDeparturePaths (LatLon[] points)
		{
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			unsafe
			{
				fixed(void* pointsP = points)
				{
					_Site_AddDeparturePaths_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_ptr__int_count(Instance, out __error, out __errorMessagePtr, new IntPtr(pointsP), points.Length);
				}
			}
			Error.HandleError(__error,__errorMessagePtr);
		}

		/// <summary>
		/// This is exposed as a method rather than a property, but it is still a single native
		/// query with the usual error handling.
		/// </summary>
		public bool IsCircleType ()
		{
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			var result = _Site_IsCircleType_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out __error, out __errorMessagePtr);
			Error.HandleError(__error,__errorMessagePtr);
			return result;
		}

		
		/// <summary>
		/// Releases the native object through its handle. Because Instance is readonly and is not
		/// cleared, any later call on this Site sends the same released handle, so the object
		/// should not be used once this returns. Nothing in the class calls this automatically.
		/// </summary>
		internal void Delete ()
		{
			GBError __error;
			NativeStringPtr __errorMessagePtr;
			 _Site_Delete(Instance, out __error, out __errorMessagePtr);
			Error.HandleError(__error,__errorMessagePtr);
		}
	}
}
