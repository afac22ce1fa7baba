/*
 * Wraps a native camera object from libgeobase.so in a managed class, so map code can move, zoom,
 * tilt and rotate the view and convert between screen points and geographic positions. Every
 * member follows the same steps: declare an error code and a message pointer, call a Cdecl entry
 * point with the stored native handle first and those two as out parameters, then pass both to
 * Error.HandleError before returning anything. Lifetime is split across calls: the static Create
 * returns a raw handle, the constructor wraps it, and Delete releases it. No finalizer or dispose
 * pattern calls Delete, so the owner of the wrapper must call it. Structs such as LatLon and Point
 * cross the boundary either by value or through a pointer to a local that the native side fills
 * in.
 */
using System;
using System.Runtime.InteropServices;
using Xamarin.Forms;

namespace Zennetia.GeoBase.OpenGL
{
	/// <summary>
	/// Holds nothing but the native handle, so every property read is a fresh native call and no
	/// value is cached on the managed side. The class is internal while its members are public, so
	/// only code in this assembly can reach them.
	/// </summary>
	internal class Camera
	{
		/// <summary>
		/// Native handle passed as the first argument to every instance entry point. It is set once
		/// in the constructor and is readonly, so after Delete the field still holds the same
		/// pointer and the wrapper must not be used again.
		/// </summary>
		internal readonly IntPtr Instance;

		/// <summary>
		/// Constructor entry point. It takes no instance; it reports failure through the error code
		/// and message pointer and returns the new native handle.
		/// </summary>
		[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _Camera_New0_out_GBError_error__out_IntPtr_errorMessage__LatLon_location__double_altitude__double_scale(out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, LatLon location, double altitude, double scale);

	 	/// <summary>
	 	/// Every declaration below uses the same shape: Cdecl calling convention, the instance
	 	/// handle (except the static queries), then the out error code and out message pointer,
	 	/// then the call's own arguments. Changing a signature here must match the native export
	 	/// exactly, because nothing checks it at compile time.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_LockRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_SetMomentumDuration_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_value(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double value);

	 	/// <summary>
	 	/// Scalar getters like this return their value directly, while the error comes back through
	 	/// the out parameters. The caller must consult the error before trusting the value.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double _Camera_GetMomentumDuration_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_SetAltitude_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_altitude(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double altitude);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_SetRotationAltitudeLimit_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_altitude(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double altitude);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_MoveUp_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_delta(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double delta);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_MoveDown_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_delta(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double delta);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_MoveLeft_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_delta(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double delta);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_MoveRight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_delta(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double delta);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_ZoomIn_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_delta(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double delta);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_ZoomOut_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_delta(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double delta);

	 	/// <summary>
	 	/// No MarshalAs attribute is given, so the bool return uses the runtime's default bool
	 	/// marshalling. The same holds for DidMove, GetIsAnimating and the bool argument of
	 	/// LockOnTarget.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _Camera_IsSpaceVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	/// <summary>
	 	/// Takes latitude and longitude as two doubles rather than a LatLon, unlike SetCenter and
	 	/// LockOnTarget. The duration is an int count of milliseconds.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_MoveTo_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_lat__double_lon__double_altitude__double_rotation__double_tilt__int_milliseconds(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double lat, double lon, double altitude, double rotation, double tilt, int milliseconds);

	 	/// <summary>
	 	/// Has no instance parameter. The limit is read without any camera handle, and the
	 	/// minimum-altitude entry point below works the same way.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double _Camera_GetMaxAltitude_out_GBError_error__out_IntPtr_errorMessage(out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double _Camera_GetMinAltitude_out_GBError_error__out_IntPtr_errorMessage(out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double _Camera_GetScale_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_SetTilt_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_tilt(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double tilt);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double _Camera_GetTilt_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double _Camera_GetSmoothedTilt_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	/// <summary>
	 	/// Returns float, unlike the other scalar getters, which return double. AspectRatio keeps
	 	/// that type.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern float _Camera_GetAspectRatio_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_SetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_rotate(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double rotate);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double _Camera_GetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	/// <summary>
	 	/// The result comes back through a LatLon pointer instead of a return value. C# allows
	 	/// pointers only to unmanaged structs, so LatLon must stay blittable for this to compile
	 	/// and to match the native layout. The screen point goes in by value.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		unsafe private static extern void _Camera_ScreenToLatLon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Xamarin_Forms_Point_point(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, Point point, LatLon* result);

	 	/// <summary>
	 	/// Mirror of ScreenToLatLon. The LatLon goes in by value and the native side writes a Point
	 	/// through the pointer.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		unsafe private static extern void _Camera_LatLonToScreen_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_point(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, LatLon point, Point* result);

	 	/// <summary>
	 	/// Writes a Point, not a LatLon, even though Center below yields a LatLon. The two values
	 	/// have different types on the managed side.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		unsafe private static extern void _Camera_GetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, Point* result);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double _Camera_GetAltitude_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_SetCenter_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_value(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, LatLon value);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		unsafe private static extern void _Camera_GetCenter_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, LatLon* result);

	 	/// <summary>
	 	/// Window size comes back as double, while Resize below takes int width and height.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double _Camera_WindowWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double _Camera_WindowHeight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _Camera_DidMove_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _Camera_GetIsAnimating_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_Animate_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_CancelAnimation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	/// <summary>
	 	/// Takes integer dimensions. Callers holding fractional layout sizes must round or truncate
	 	/// them before calling.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_Resize_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width__int_height(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, int width, int height);

	 	/// <summary>
	 	/// Both pinch entry points take two touch positions as four separate doubles, the first and
	 	/// second point's x and y in that order.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_PinchMoved_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_x1__double_y1__double_x2__double_y2(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double x1, double y1, double x2, double y2);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_PanStarted_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_x__double_y(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double x, double y);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_PinchStarted_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_x1__double_y1__double_x2__double_y2(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double x1, double y1, double x2, double y2);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_PanMoved_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_x__double_y(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, double x, double y);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_TouchesEnded_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double _Camera_HeightMeters_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern double _Camera_WidthMeters_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);

	 	/// <summary>
	 	/// Passes a lock flag and a location together. The location argument is sent even when
	 	/// locked is false.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_LockOnTarget_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_locked__LatLon_location(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage, bool locked, LatLon location);

	 	/// <summary>
	 	/// Release entry point. It takes the instance handle like the others but returns nothing.
	 	/// </summary>
	 	[DllImport("libgeobase.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Camera_Delete(IntPtr instance, out Zennetia.GeoBase.Internal.GBError error, out IntPtr errorMessage);



		/// <summary>
		/// Returns the raw handle rather than a Camera, so the caller wraps it with the
		/// constructor, for example new Camera(Camera.Create(loc, alt, scale)). The error check
		/// runs before the handle is handed back.
		/// </summary>
		internal static IntPtr Create(LatLon location, double altitude, double scale)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			// Scale is fixed here. The wrapper offers only a getter for Scale afterwards, so this
			// argument is the only way to set it from managed code.
			var result = _Camera_New0_out_GBError_error__out_IntPtr_errorMessage__LatLon_location__double_altitude__double_scale(out error, out errorMessage, location, altitude, scale);
			// Checked before return so the caller sees the native error status before using the
			// handle.
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// Stores the handle without validation. An IntPtr.Zero or an already-deleted handle is
		/// accepted and only fails later, in whatever the native calls do with it.
		/// </summary>
		internal Camera(IntPtr instance)
		{
			Instance = instance;
		}

		/// <summary>
		/// Get and set go through two separate entry points. Reading right after writing makes a
		/// second native call rather than echoing the written value.
		/// </summary>
		public double MomentumDuration
		{
			get
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				var result = _Camera_GetMomentumDuration_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
				return result;
			}
			set
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				_Camera_SetMomentumDuration_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_value(Instance, out error, out errorMessage, value);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// No range check is done here. Callers that need bounds can read the static MinAltitude
		/// and MaxAltitude, which the native side reports independently of any instance.
		/// </summary>
		public double Altitude
		{
			get
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				var result = _Camera_GetAltitude_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
				return result;
			}
			set
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				_Camera_SetAltitude_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_altitude(Instance, out error, out errorMessage, value);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// Write-only: no getter entry point is declared, so the current limit cannot be read back
		/// through this wrapper.
		/// </summary>
		public double RotationAltitudeLimit
		{
			set
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				_Camera_SetRotationAltitudeLimit_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_altitude(Instance, out error, out errorMessage, value);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// Static, so it can be read without a camera handle, for example to validate an altitude
		/// before calling Create. Each read makes a native call.
		/// </summary>
		public static double MaxAltitude
		{
			get
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				var result = _Camera_GetMaxAltitude_out_GBError_error__out_IntPtr_errorMessage(out error, out errorMessage);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
				return result;
			}
		}

		public static double MinAltitude
		{
			get
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				var result = _Camera_GetMinAltitude_out_GBError_error__out_IntPtr_errorMessage(out error, out errorMessage);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
				return result;
			}
		}

		/// <summary>
		/// Read-only. The only way this wrapper sets scale is the scale argument of Create.
		/// </summary>
		public double Scale
		{
			get
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				var result = _Camera_GetScale_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
				return result;
			}
		}

		/// <summary>
		/// Tilt and SmoothedTilt come from different entry points. A value written here need not
		/// equal SmoothedTilt read at the same moment.
		/// </summary>
		public double Tilt
		{
			get
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				var result = _Camera_GetTilt_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
				return result;
			}
			set
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				_Camera_SetTilt_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_tilt(Instance, out error, out errorMessage, value);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// Separate read-only query, with no setter declared.
		/// </summary>
		public double SmoothedTilt
		{
			get
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				var result = _Camera_GetSmoothedTilt_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
				return result;
			}
		}

		/// <summary>
		/// Stays float to match the native return type.
		/// </summary>
		public float AspectRatio
		{
			get
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				var result = _Camera_GetAspectRatio_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
				return result;
			}
		}

		/// <summary>
		/// Rotation can also be affected by LockRotation and RotationAltitudeLimit. This property
		/// only forwards values and does not check them.
		/// </summary>
		public double Rotation
		{
			get
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				var result = _Camera_GetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
				return result;
			}
			set
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				_Camera_SetRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_rotate(Instance, out error, out errorMessage, value);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// Takes the address of an uninitialized stack local. C# allows &amp; on an unassigned
		/// local and then treats it as assigned; the native call is what fills it. Stack locals do
		/// not move, so no fixed statement is needed.
		/// </summary>
		public unsafe Point Location
		{
			get
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				// Point here is the Xamarin.Forms Point, a pair of doubles. Its layout must match
				// what the native side writes.
				Point result;
				_Camera_GetLocation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage, &result);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
				return result;
			}
		}

		/// <summary>
		/// The getter returns the value through a pointer, while the setter passes the LatLon by
		/// value. Both use the same struct layout.
		/// </summary>
		public unsafe LatLon Center
		{
			get
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				LatLon result;
				_Camera_GetCenter_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage, &result);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
				return result;
			}
			set
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				_Camera_SetCenter_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_value(Instance, out error, out errorMessage, value);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// A read-only query. Animate, CancelAnimation and MoveTo's millisecond duration are the
		/// calls in this class that deal with animation.
		/// </summary>
		public bool IsAnimating
		{
			get
			{
				Zennetia.GeoBase.Internal.GBError error;
				IntPtr errorMessage;
				var result = _Camera_GetIsAnimating_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
				return result;
			}
		}

		/// <summary>
		/// Takes no argument, and no matching unlock entry point is declared in this class.
		/// </summary>
		public void LockRotation()
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_LockRotation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// MoveUp, MoveDown, MoveLeft and MoveRight each forward delta unchanged. No sign or range
		/// check happens here, so any negative or zero value reaches native code as is.
		/// </summary>
		public void MoveUp(double delta)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_MoveUp_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_delta(Instance, out error, out errorMessage, delta);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Forwards delta unchanged, like MoveUp.
		/// </summary>
		public void MoveDown(double delta)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_MoveDown_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_delta(Instance, out error, out errorMessage, delta);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Forwards delta unchanged to the left-move entry point.
		/// </summary>
		public void MoveLeft(double delta)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_MoveLeft_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_delta(Instance, out error, out errorMessage, delta);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Forwards delta unchanged to the right-move entry point.
		/// </summary>
		public void MoveRight(double delta)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_MoveRight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_delta(Instance, out error, out errorMessage, delta);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// ZoomIn and ZoomOut are separate entry points, each taking the delta as given, with no
		/// clamping to MinAltitude or MaxAltitude on the managed side.
		/// </summary>
		public void ZoomIn(double delta)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_ZoomIn_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_delta(Instance, out error, out errorMessage, delta);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Mirror of ZoomIn, with the same unchecked delta.
		/// </summary>
		public void ZoomOut(double delta)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_ZoomOut_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_delta(Instance, out error, out errorMessage, delta);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// A method rather than a property, but it behaves the same way: one native call per
		/// invocation, with the bool checked against the error status first.
		/// </summary>
		public bool IsSpaceVisible()
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			var result = _Camera_IsSpaceVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// The angles and duration go straight through. A caller holding a LatLon must split it
		/// into lat and lon here, unlike SetCenter.
		/// </summary>
		public void MoveTo(double lat, double lon, double altitude, double rotation, double tilt, int milliseconds)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_MoveTo_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_lat__double_lon__double_altitude__double_rotation__double_tilt__int_milliseconds(Instance, out error, out errorMessage, lat, lon, altitude, rotation, tilt, milliseconds);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Converts a screen point into a geographic position using the camera's current state. A
		/// result taken before Resize or a move can differ from one taken after.
		/// </summary>
		public unsafe LatLon ScreenToLatLon(Point point)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			// Filled by the native call through its address, with the same rule as Location: a
			// stack local, so no pinning is needed.
			LatLon result;
			_Camera_ScreenToLatLon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__Xamarin_Forms_Point_point(Instance, out error, out errorMessage, point, &result);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// Inverse direction of ScreenToLatLon. The result is written into the local Point through
		/// its address.
		/// </summary>
		public unsafe Point LatLonToScreen(LatLon point)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			Point result;
			_Camera_LatLonToScreen_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__LatLon_point(Instance, out error, out errorMessage, point, &result);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// Exposed as a method, not a property. It returns the width the native side holds, which
		/// Resize sets.
		/// </summary>
		public double WindowWidth()
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			var result = _Camera_WindowWidth_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// Counterpart of WindowWidth for the height.
		/// </summary>
		public double WindowHeight()
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			var result = _Camera_WindowHeight_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// Returns whatever movement flag the native side keeps. This wrapper holds no state of its
		/// own to compare against.
		/// </summary>
		public bool DidMove()
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			var result = _Camera_DidMove_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// Takes no arguments, so any progress it makes depends entirely on state kept inside the
		/// native camera.
		/// </summary>
		public void Animate()
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_Animate_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Forwards the cancel request. Whether IsAnimating turns false afterwards is decided on
		/// the native side.
		/// </summary>
		public void CancelAnimation()
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_CancelAnimation_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Sends integer dimensions. WindowWidth, WindowHeight, AspectRatio and the screen
		/// conversions read back through separate calls after this.
		/// </summary>
		public void Resize(int width, int height)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_Resize_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width__int_height(Instance, out error, out errorMessage, width, height);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// The four values are the two touch points, first x1 then y1, then x2 then y2, in the same
		/// order as PinchStarted.
		/// </summary>
		public void PinchMoved(double x1, double y1, double x2, double y2)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_PinchMoved_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_x1__double_y1__double_x2__double_y2(Instance, out error, out errorMessage, x1, y1, x2, y2);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Pan and pinch calls are forwarded one by one, and this class does not track which
		/// gesture is in progress. Any order the native side expects, such as started before moved
		/// and TouchesEnded last, must be kept by the caller.
		/// </summary>
		public void PanStarted(double x, double y)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_PanStarted_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_x__double_y(Instance, out error, out errorMessage, x, y);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Takes the same argument order as PinchMoved: first point, then second point.
		/// </summary>
		public void PinchStarted(double x1, double y1, double x2, double y2)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_PinchStarted_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_x1__double_y1__double_x2__double_y2(Instance, out error, out errorMessage, x1, y1, x2, y2);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Single-touch counterpart of PinchMoved, taking one screen position.
		/// </summary>
		public void PanMoved(double x, double y)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_PanMoved_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__double_x__double_y(Instance, out error, out errorMessage, x, y);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Carries no coordinates. It only signals the end of the current touch sequence to the
		/// native camera.
		/// </summary>
		public void TouchesEnded()
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_TouchesEnded_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Returned as a method result with the usual error check. Nothing here converts units or
		/// relates it to WindowHeight.
		/// </summary>
		public double HeightMeters()
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			var result = _Camera_HeightMeters_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// Works the same way as HeightMeters, for the horizontal extent.
		/// </summary>
		public double WidthMeters()
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			var result = _Camera_WidthMeters_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// Both values are always sent together. To release a lock, a caller still has to supply
		/// some LatLon along with false.
		/// </summary>
		public void LockOnTarget(bool locked, LatLon location)
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_LockOnTarget_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_locked__LatLon_location(Instance, out error, out errorMessage, locked, location);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Internal, so only code in this assembly can free the native object. Instance is not
		/// cleared afterwards, so any later call on this wrapper would reuse the released handle.
		/// </summary>
		internal void Delete()
		{
			Zennetia.GeoBase.Internal.GBError error;
			IntPtr errorMessage;
			_Camera_Delete(Instance, out error, out errorMessage);
			Zennetia.GeoBase.Internal.Error.HandleError(error, errorMessage);
		}
	}
}
