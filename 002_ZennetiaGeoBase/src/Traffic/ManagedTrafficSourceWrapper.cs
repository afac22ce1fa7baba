/*
 * Exposes a managed traffic provider to native code: the constructor registers a callback with a
 * native wrapper, and each native call is handed to the subclass's GetTraffic as a TrafficRequest.
 */
using System;

namespace Zennetia.GeoBase.Traffic
{
    internal unsafe abstract class ManagedTrafficSourceWrapper : INativeTrafficSource, IDisposable, IGenericTrafficSource
    {
        private IntPtr native;
        /// <summary>
        /// Kept in a field so the delegate passed to native code is not garbage-collected while the
        /// native wrapper can still call it.
        /// </summary>
        private TrafficInfoDelegate deleg;
        private bool disposed;
        protected abstract void GetTraffic(ITrafficRequest request);

        public ManagedTrafficSourceWrapper()
        {
            deleg = GetTrafficInfo;
            native = TrafficInterop.ManagedSourceWrapperCreate(deleg);
        }

        ~ManagedTrafficSourceWrapper()
        {
            Dispose(false);
        }

        private void GetTrafficInfo(IntPtr linkInfosPtr, int numLinkInfos)
        {
            GetTraffic(new TrafficRequest((LinkInfo*)linkInfosPtr.ToPointer(), numLinkInfos));
        }

        public IntPtr UnmanagedSource
        {
            get { return native; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Guards against deleting the native wrapper twice, whether reached from Dispose or
            // the finalizer.
            if (!disposed)
            {
                TrafficInterop.ManagedSourceWrapperDelete(native);
                disposed = true;
            }
        }
    }
}
