/*
 * Wraps a native regional speed-limit profile built from JSON text, holding its handle until
 * Dispose or the finalizer frees it. A shared Default instance is built lazily from an embedded
 * JSON resource on first read, and the setter can replace it.
 */
using System;
using System.IO;
using System.Reflection;

namespace Zennetia.GeoBase.RegionalSpeedLimits
{
    public class RegionalSpeedLimitProfile : IDisposable
    {
        #region Members

        private static object _lock = new object();
        private bool _isDisposed;

        internal IntPtr NativeRegionalSpeedLimits { get; private set; }

        #endregion Members

        #region Properties

        /// <summary>
        /// Cached shared instance; null until Default is first read or assigned.
        /// </summary>
        private static RegionalSpeedLimitProfile _default;

        public static RegionalSpeedLimitProfile Default
        {
            get
            {
                if (_default == null)
                {
                    // Double-checked locking: the second null test inside the lock keeps two
                    // threads that both saw null from each building a profile.
                    lock (_lock)
                    {
                        if (_default == null)
                        {
                            _default = LoadDefault();
                        }
                    }
                }
                return _default;
            }
            set { _default = value; }
        }

        #endregion

        #region Constructors (1)

        public RegionalSpeedLimitProfile(string json)
        {
            // The handle from the marshal helper is the one Dispose later passes to the native
            // free call.
            NativeRegionalSpeedLimits = GBMarshalHelper.GetRegionalSpeedProfile(json);
        }

        #endregion Constructors

        #region Methods (3)

        private static RegionalSpeedLimitProfile LoadDefault()
        {
            var json = string.Empty;
            using(var reader = new System.IO.StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zennetia.GeoBase.Resources.RegionalSpeedLimits_gen.json")))
            {
               json = reader.ReadToEnd();
            }

            return new RegionalSpeedLimitProfile(json);
        }

        /// <summary>
        /// Finalizer to free unmanaged resources if user forgot to dispose.
        /// </summary>
        ~RegionalSpeedLimitProfile()
        {
            if (!_isDisposed)
                Dispose();
        }

        /// <summary>
        /// Implementation of IDisposable to free resources.
        /// </summary>
        public void Dispose()
        {
            // The flag makes the native free run at most once per instance, whether Dispose is
            // reached from user code, the finalizer, or both.
            if (!_isDisposed)
            {
                _isDisposed = true;
                GBInterop.GeoBaseFreeRegionalSpeedProfile(NativeRegionalSpeedLimits);
            }
        }

        #endregion Methods
    }
}
