/*
 * Wraps one native map world from libgeobase.so behind a managed class that holds its handle. Most
 * members follow the same path: call a Cdecl entry point with the handle, receive a GBError status
 * and a raw message pointer through out parameters, and hand both to Error.HandleError. Only then
 * is the result returned, with returned pointers wrapped in Circle, RoutePath, Camera, Icon, Site
 * or BillboardIcon objects. The handle comes either from Create, through the four-argument
 * constructor, or from an existing pointer. Dispose releases the native world once through Delete.
 * Icons and sites made by the world are released by passing them back to the matching Destroy
 * method on it.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;
using DeallocFunc = System.Action<System.IntPtr, Zennetia.GeoBase.Internal.GBError, System.IntPtr>;
using Zennetia.GeoBase;

namespace Zennetia.GeoBase.OpenGL
{
	/// <summary>
	/// Owns one native world handle. The class declares no finalizer, so the native world is
	/// released only through Dispose, and callers need to dispose it, for example with a using
	/// block, when they are done with it.
	/// </summary>
	internal class World : IDisposable
	{
		/// <summary>
		/// Native pointer passed as the first argument to each instance call. It is readonly and
		/// Dispose does not clear it, so it keeps the same value after the native world has been
		/// deleted.
		/// </summary>
		internal readonly IntPtr Instance;
		/// <summary>
		/// Set by Dispose before the native delete runs, so a second Dispose call does nothing. No
		/// other member reads it.
		/// </summary>
		bool _isDisposed;

		/// <summary>
		/// Builds the native world and returns its raw handle. The status and message go to
		/// Error.HandleError before the handle is returned, so an error is dealt with before the
		/// constructor stores the pointer. Width, height and pixel ratio are forwarded as given;
		/// nothing here checks them for zero or negative values.
		/// </summary>
		internal static IntPtr Create(string stylePath, int width, int height, double pixelRatio)
		{
			GBError error;
			IntPtr errorMessage;
			// The native call fills both out parameters; errorMessage is passed on as a raw
			// pointer and is not converted to a string here.
			IntPtr result = _World_New0_out_GBError_error__out_IntPtr_errorMessage__string_stylePath__int_width__int_height__double_pixelRatio(out error, out errorMessage, stylePath, width, height, pixelRatio);
			Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// Wraps a handle obtained elsewhere without creating anything. Dispose on an object built
		/// this way still calls the native delete on that pointer, so only pass in a handle this
		/// object is meant to own.
		/// </summary>
		internal World (IntPtr instance)
		{
			Instance = instance;
		}

		#region properties
		/// <summary>
		/// Each read makes a new native call and builds a new Circle around the returned pointer,
		/// so two reads give two separate managed wrappers.
		/// </summary>
		public Circle Circle
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				Circle result = new Circle(_World_GetCircle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage));
				Error.HandleError(error, errorMessage);
				return result;
			}
		}

		/// <summary>
		/// Write-only: the value is a style path forwarded to the native side. There is no getter,
		/// so the current style cannot be read back through this class.
		/// </summary>
		public string Style
		{
			set 
			{
				GBError error;
				IntPtr errorMessage;
				_World_SetStyle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_stylePath(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// Like Circle, each read builds a new RoutePath wrapper from a fresh native call.
		/// </summary>
		public RoutePath RoutePath
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				RoutePath result = new RoutePath(_World_GetRoutePath_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage));
				Error.HandleError(error, errorMessage);
				return result;
			}
		}

		/// <summary>
		/// Same pattern for Camera. When the camera is adjusted many times, keeping one returned
		/// reference avoids building a new wrapper and making a native call on each access.
		/// </summary>
		public Camera Camera
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				Camera result = new Camera(_World_GetCamera_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage));
				Error.HandleError(error, errorMessage);
				return result;
			}
		}

		/// <summary>
		/// No managed copy is kept: the getter reads the native flag on every access and the setter
		/// forwards the value immediately.
		/// </summary>
		public bool AreLabelsVisible
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				bool result = _World_GetAreLabelsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
			set 
			{
				GBError error;
				IntPtr errorMessage;
				_World_SetAreLabelsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// Same uncached get and set pattern as AreLabelsVisible, applied to the metrics flag.
		/// </summary>
		public bool AreMetricsCalculated
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				bool result = _World_GetAreMetricsCalculated_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
			set 
			{
				GBError error;
				IntPtr errorMessage;
				_World_SetAreMetricsCalculated_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// Same uncached get and set pattern, for the custom-layer flag.
		/// </summary>
		public bool AreCustomLayersVisible
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				bool result = _World_GetAreCustomLayersVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
			set 
			{
				GBError error;
				IntPtr errorMessage;
				_World_SetAreCustomLayersVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		/// <summary>
		/// Each count is a fresh native query returned as a 32-bit int. Nothing is cached, so
		/// reading all nine counts below makes nine native calls.
		/// </summary>
		public int NumBlocks
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				int result = _World_GetNumBlocks_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
		}

		public int NumStreets
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				int result = _World_GetNumStreets_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
		}

		public int NumPolygons
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				int result = _World_GetNumPolygons_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
		}

		public int NumLines
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				int result = _World_GetNumLines_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
		}

		public int NumPoints
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				int result = _World_GetNumPoints_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
		}

		/// <summary>
		/// The vertex counts are separate native queries from the element counts above; nothing
		/// here derives one from the other.
		/// </summary>
		public int NumStreetVertices
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				int result = _World_GetNumStreetVertices_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
		}

		public int NumPolygonVertices
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				int result = _World_GetNumPolygonVertices_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
		}

		public int NumLineVertices
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				int result = _World_GetNumLineVertices_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
		}

		public int NumPointVertices
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				int result = _World_GetNumPointVertices_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
		}

		/// <summary>
		/// The float is forwarded unchanged in both directions. No range check is made here, so any
		/// limits are applied, if at all, by the native side.
		/// </summary>
		public float LabelDensity
		{
			get 
			{
				GBError error;
				IntPtr errorMessage;
				float result = _World_GetLabelDensity_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
				Error.HandleError(error, errorMessage);
				return result;
			}
			set 
			{
				GBError error;
				IntPtr errorMessage;
				_World_SetLabelDensity_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_density(Instance, out error, out errorMessage, value);
				Error.HandleError(error, errorMessage);
			}
		}

		#endregion
		#region functions

		/// <summary>
		/// Unlike the other instance members, the native call receives no instance pointer, so it
		/// is not directed at this world's handle. The status and message are still checked as
		/// usual.
		/// </summary>
		public void Invalidate()
		{
			GBError error;
			IntPtr errorMessage;
			_World_Invalidate_out_GBError_error__out_IntPtr_errorMessage(out error, out errorMessage);
			Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Loads an icon from a file path through this world and wraps the returned pointer.
		/// DestroyIcon on the same world is the matching release call.
		/// </summary>
		public Icon CreateIcon(string path)
		{
			GBError error;
			IntPtr errorMessage;
			Icon result = new Icon(_World_CreateIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_path(Instance, out error, out errorMessage, path));
			Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// Passes icon.Instance to the native side, so a null icon throws NullReferenceException
		/// before any native call. The managed Icon is not changed here, and its Instance still
		/// holds the pointer that was just passed for destruction.
		/// </summary>
		public void DestroyIcon(Icon icon)
		{
			GBError error;
			IntPtr errorMessage;
			_World_DestroyIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_icon(Instance, out error, out errorMessage, icon.Instance);
			Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Forwards the new width and height as given, with no check for zero or negative values.
		/// </summary>
		public void Resize(int width, int height)
		{
			GBError error;
			IntPtr errorMessage;
			_World_Resize_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width__int_height(Instance, out error, out errorMessage, width, height);
			Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Draws through the native side using this world's handle. The status is checked after
		/// every call, so an error raised while drawing a frame is reported at this call.
		/// </summary>
		public void Render()
		{
			GBError error;
			IntPtr errorMessage;
			_World_Render_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage);
			Error.HandleError(error, errorMessage);
		}



		/// <summary>
		/// The buffer is a raw pointer passed through unchanged. The caller allocates it, keeps
		/// ownership of it and must make it large enough for what the native side writes, since
		/// nothing here knows or checks its size.
		/// </summary>
		public void ReadImageData(IntPtr buffer)
		{
			GBError error;
			IntPtr errorMessage;
			_World_ReadImageData_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_buffer(Instance, out error, out errorMessage, buffer);
			Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Creates a site inside the native world and wraps the returned pointer; DestroySite on
		/// the same world is the matching release call.
		/// </summary>
		public Site CreateSite()
		{
			GBError error;
			IntPtr errorMessage;
			Site result = new Site(_World_CreateSite_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(Instance, out error, out errorMessage));
			Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// Same shape as DestroyIcon: site.Instance is passed, a null site throws before the native
		/// call, and the Site wrapper is left unchanged.
		/// </summary>
		public void DestroySite(Site site)
		{
			GBError error;
			IntPtr errorMessage;
			_World_DestroySite_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_site(Instance, out error, out errorMessage, site.Instance);
			Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Like CreateIcon, but it returns a BillboardIcon wrapper. DestroyBillboardIcon is its
		/// matching release call, separate from DestroyIcon.
		/// </summary>
		public BillboardIcon CreateBillboardIcon(string path)
		{
			GBError error;
			IntPtr errorMessage;
			BillboardIcon result = new BillboardIcon(_World_CreateBillboardIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_path(Instance, out error, out errorMessage, path));
			Error.HandleError(error, errorMessage);
			return result;
		}

		/// <summary>
		/// Passes icon.Instance to the billboard release entry. A plain Icon cannot be passed here
		/// because the parameter type differs.
		/// </summary>
		public void DestroyBillboardIcon(BillboardIcon icon)
		{
			GBError error;
			IntPtr errorMessage;
			_World_DestroyBillboardIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_icon(Instance, out error, out errorMessage, icon.Instance);
			Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// The two overloads choose the native entry by the C# type of value.
		/// SetStyleParameter("p", 2) binds to this int version and SetStyleParameter("p", 2f) to
		/// the float version. A double argument matches neither overload without a cast.
		/// </summary>
		public void SetStyleParameter(string parameter, int value)
		{
			GBError error;
			IntPtr errorMessage;
			_World_SetStyleParameter_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_parameter__int_value(Instance, out error, out errorMessage, parameter, value);
			Error.HandleError(error, errorMessage);
		}

		/// <summary>
		/// Float counterpart. An int argument binds to the int overload instead, because that is an
		/// exact match.
		/// </summary>
		public void SetStyleParameter(string parameter, float value)
		{
			GBError error;
			IntPtr errorMessage;
			_World_SetStyleParameter_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_parameter__float_value(Instance, out error, out errorMessage, parameter, value);
			Error.HandleError(error, errorMessage);
		}

		#endregion
		
		#region delete
		/// <summary>
		/// Frees the native world through its handle. In this class only Dispose calls it, and the
		/// Dispose flag keeps it from running twice for the same object.
		/// </summary>
		internal void Delete()
		{
			GBError error;
			IntPtr errorMessage;
			_World_Delete(Instance, out error, out errorMessage);
			Error.HandleError(error, errorMessage);
		}

		#endregion

		/// <summary>
		/// Each import names its native symbol through EntryPoint and uses the Cdecl convention.
		/// The error status and message come back as out parameters, and the message stays a raw
		/// pointer for Error.HandleError. No CharSet is given, so string arguments use the default
		/// Ansi marshaling, which is UTF-8 on Unix runtimes.
		/// </summary>
		[DllImport("libgeobase.so", EntryPoint = "_World_New0_out_GBError_error__out_IntPtr_errorMessage__string_stylePath__int_width__int_height__double_pixelRatio", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr _World_New0_out_GBError_error__out_IntPtr_errorMessage__string_stylePath__int_width__int_height__double_pixelRatio(out GBError error, out IntPtr errorMessage, string stylePath, int width, int height, double pixelRatio);

		/// <summary>
		/// Takes only the two out parameters, with no instance pointer, which is why Invalidate can
		/// be called without this world's handle.
		/// </summary>
		[DllImport("libgeobase.so", EntryPoint = "_World_Invalidate_out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_Invalidate_out_GBError_error__out_IntPtr_errorMessage(out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetCircle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr _World_GetCircle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_CreateIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_path", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr _World_CreateIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_path(IntPtr instance, out GBError error, out IntPtr errorMessage, string path);

		[DllImport("libgeobase.so", EntryPoint = "_World_SetStyle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_stylePath", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_SetStyle_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_stylePath(IntPtr instance, out GBError error, out IntPtr errorMessage, string stylePath);

		[DllImport("libgeobase.so", EntryPoint = "_World_DestroyIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_icon", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_DestroyIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_icon(IntPtr instance, out GBError error, out IntPtr errorMessage, IntPtr icon);


		[DllImport("libgeobase.so", EntryPoint = "_World_GetRoutePath_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr _World_GetRoutePath_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_Resize_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width__int_height", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_Resize_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__int_width__int_height(IntPtr instance, out GBError error, out IntPtr errorMessage, int width, int height);

		[DllImport("libgeobase.so", EntryPoint = "_World_Render_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_Render_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetCamera_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr _World_GetCamera_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);


		[DllImport("libgeobase.so", EntryPoint = "_World_ReadImageData_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_buffer", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_ReadImageData_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_buffer(IntPtr instance, out GBError error, out IntPtr errorMessage, IntPtr buffer);

		[DllImport("libgeobase.so", EntryPoint = "_World_CreateSite_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr _World_CreateSite_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_DestroySite_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_site", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_DestroySite_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_site(IntPtr instance, out GBError error, out IntPtr errorMessage, IntPtr site);

		[DllImport("libgeobase.so", EntryPoint = "_World_CreateBillboardIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_path", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr _World_CreateBillboardIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_path(IntPtr instance, out GBError error, out IntPtr errorMessage, string path);

		[DllImport("libgeobase.so", EntryPoint = "_World_DestroyBillboardIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_icon", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_DestroyBillboardIcon_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__IntPtr_icon(IntPtr instance, out GBError error, out IntPtr errorMessage, IntPtr icon);

		/// <summary>
		/// No MarshalAs attribute is set, so this bool return, and the bool returns and parameters
		/// below, use the default 4-byte BOOL marshaling.
		/// </summary>
		[DllImport("libgeobase.so", EntryPoint = "_World_GetAreLabelsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern bool _World_GetAreLabelsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_SetAreLabelsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_SetAreLabelsVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value(IntPtr instance, out GBError error, out IntPtr errorMessage, bool value);

		[DllImport("libgeobase.so", EntryPoint = "_World_SetAreMetricsCalculated_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_SetAreMetricsCalculated_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value(IntPtr instance, out GBError error, out IntPtr errorMessage, bool value);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetAreMetricsCalculated_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern bool _World_GetAreMetricsCalculated_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_SetAreCustomLayersVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_SetAreCustomLayersVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__bool_value(IntPtr instance, out GBError error, out IntPtr errorMessage, bool value);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetAreCustomLayersVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern bool _World_GetAreCustomLayersVisible_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetNumBlocks_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern int _World_GetNumBlocks_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetNumStreets_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern int _World_GetNumStreets_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetNumPolygons_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern int _World_GetNumPolygons_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetNumLines_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern int _World_GetNumLines_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetNumPoints_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern int _World_GetNumPoints_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetNumStreetVertices_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern int _World_GetNumStreetVertices_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetNumPolygonVertices_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern int _World_GetNumPolygonVertices_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetNumLineVertices_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern int _World_GetNumLineVertices_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetNumPointVertices_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern int _World_GetNumPointVertices_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_GetLabelDensity_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage", CallingConvention = CallingConvention.Cdecl)]
		static extern float _World_GetLabelDensity_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage(IntPtr instance, out GBError error, out IntPtr errorMessage);

		[DllImport("libgeobase.so", EntryPoint = "_World_SetLabelDensity_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_density", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_SetLabelDensity_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__float_density(IntPtr instance, out GBError error, out IntPtr errorMessage, float density);

		[DllImport("libgeobase.so", EntryPoint = "_World_SetStyleParameter_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_parameter__int_value", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_SetStyleParameter_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_parameter__int_value(IntPtr instance, out GBError error, out IntPtr errorMessage, string parameter, int value);

		[DllImport("libgeobase.so", EntryPoint = "_World_SetStyleParameter_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_parameter__float_value", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_SetStyleParameter_IntPtr_instance__out_GBError_error__out_IntPtr_errorMessage__string_parameter__float_value(IntPtr instance, out GBError error, out IntPtr errorMessage, string parameter, float value);

		/// <summary>
		/// Unlike the other symbols, this entry name carries no parameter suffix. Its parameters
		/// still follow the same instance, status and message order.
		/// </summary>
		[DllImport("libgeobase.so", EntryPoint = "_World_Delete", CallingConvention = CallingConvention.Cdecl)]
		static extern void _World_Delete(IntPtr instance, out GBError error, out IntPtr errorMessage);

		/// <summary>
		/// Creates a new native world through Create and stores the returned handle, which Dispose
		/// later deletes.
		/// </summary>
		internal World(string stylePath, int width, int height, double pixelRatio)
		{
			Instance = Create(stylePath, width, height, pixelRatio);
		}

		/// <summary>
		/// The flag is set before Delete runs. If Delete's error handling interrupts the call, a
		/// later Dispose still does not call the native delete a second time.
		/// </summary>
		public void Dispose()
		{
			if(!_isDisposed)
			{
				_isDisposed = true;
				Delete();
			}
		}
	}
}
