/*
 * Wraps an unmanaged real-time traffic source: the constructor creates the native handle, and
 * Dispose or the finalizer deletes it once, while lookups pass that handle to
 * Traffic.GetTrafficSourceLinkSpeed.
 */
using System;
namespace Zennetia.GeoBase.Traffic
{
	public abstract class TMCTrafficBase : ITrafficSource, IGenericTrafficSource, INativeTrafficSource, IDisposable
	{
		protected DateTime m_CreatedTime;
		public DateTime CreatedTime { get { return m_CreatedTime; } }
		protected internal IntPtr native;
		IntPtr INativeTrafficSource.UnmanagedSource { get { return native; } }
		/// <summary>
		/// Set after the native delete, so a second Dispose, or the finalizer after an explicit
		/// Dispose, deletes nothing again.
		/// </summary>
		private bool disposed;

		private void Dispose(bool disposing)
		{
			if(!disposed)
			{
				TrafficInterop.RealTimeTrafficSourceDelete(native);
				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// The handle is already released, so finalization is skipped.
			GC.SuppressFinalize(this);
		}

		protected internal TMCTrafficBase()
		{
			native = TrafficInterop.RealTimeTrafficSourceCreate();
		}

		~TMCTrafficBase()
		{
			Dispose(false);
		}
		public TrafficInfo GetTrafficInfo(string tmc, DateTime date)
		{
			// Wraps the single TMC code in a one-element array and passes null for the time zone.
			return Traffic.GetTrafficSourceLinkSpeed(native, new[] { tmc }, date, null);
		}
		public TrafficInfo GetTrafficInfo(string tmc, DateTime date, TimeZone timeZone)
		{
			return Traffic.GetTrafficSourceLinkSpeed(native, new[] { tmc }, date, timeZone);
		}
	}
}
