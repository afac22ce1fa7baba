using System;

namespace Zennetia.GeoBase.Geocoding
{
	/// <summary>
	/// A native allocator for one geocoding request: what the native searches return lives in it
	/// until it is disposed.
	/// </summary>
	internal class GeocoderAllocator : IDisposable
	{
		IntPtr _native;

		public GeocoderAllocator()
		{
			_native = GeoCoderInterop.CreateGeocoderAllocator();
		}

		public IntPtr Native { get { return _native; } }

		public void Dispose()
		{
			if (_native != IntPtr.Zero)
			{
				GeoCoderInterop.DeleteGeocoderAllocator(_native);
				_native = IntPtr.Zero;
			}
		}
	}
}
