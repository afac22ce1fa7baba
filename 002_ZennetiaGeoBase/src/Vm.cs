/*
 * Wraps a native GeoBase virtual machine built from a map style's byte code and keeps its handle
 * for interop calls. Init packs view settings into an int array, storing floats as raw bit
 * patterns, then adds the style's own parameter values and hands the array to the native VM.
 * Dispose or the finalizer destroys the native VM.
 */
using System;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
	class Vm : IDisposable
	{
		IntPtr vmObject;
		MapStyle Style;

		internal IntPtr GetObject ()
		{
			return vmObject;
		}

		internal static int IntVal (float val)
		{
			// Reinterprets the float's bits instead of converting its value, so 1.0f becomes
			// 1065353216 (0x3F800000); FloatVal reverses this.
			return BitConverter.ToInt32(BitConverter.GetBytes(val), 0);
		}

		internal static float FloatVal (int val)
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(val), 0);
		}

		internal static int IntVal (double val)
		{
			// Narrows to float first, so any precision a float cannot hold is lost.
			return IntVal((float)val);
		}

		internal void Init (double scale, double zoom, MapQuality quality, LatLon center,
				bool topLevel, double psmeq, AddLayerOverlayDelegate addLayerOverlayDel, float displayScale)
		{
			int[] p = new int[Style.ParamNames.Count];
			int i = MapStyle.DefaultParams.Count;

			p[1] = IntVal (scale);
			p[2] = IntVal ((float)quality);
			p[3] = IntVal (center.Lat);
			p[4] = IntVal (center.Lon);
			p[5] = Repository.CurrentThreadRepository.HasGlobalData ? 1 : 0;
			p[6] = (int)Settings.Platform;
			p[7] = IntVal (zoom);
			p[8] = IntVal (psmeq);
			// Style values fill every slot from DefaultParams.Count onward; default slots not set
			// above, such as slot 0, stay zero.
			Array.Copy (Style.ParamValues, i, p, i, Style.ParamValues.Length - i);
			GBInterop.GeoBaseVMInit (vmObject, p, addLayerOverlayDel, displayScale);
		}

		#region IDisposable & GeoBase Cleanup

		bool m_disposed = false;

		void Dispose (bool disposing)
		{
			// The flag stops repeated Dispose calls from destroying the native handle twice.
			if (!m_disposed)
			{
				GBInterop.GeoBaseVMDestroy (vmObject);
			}

			m_disposed = true;
		}

		#endregion

		internal Vm (MapStyle style)
		{
			Style = style;
			vmObject = GBInterop.GeoBaseVMCreate (Style.ByteCode, Style.ByteCode.Length);
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize(this);
		}

		~Vm ()
		{
			Dispose (false);
		}

		internal void SetBreakPoint (int address)
		{
		}

		internal void ClearBreakPoint (int address)
		{
		}
	}
}
