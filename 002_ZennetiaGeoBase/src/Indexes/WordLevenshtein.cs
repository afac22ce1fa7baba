/*
 * Wraps a native word-level Levenshtein matcher. The constructor checks the costs, copies the
 * query into a temporary ANSI buffer and creates a native object. Later GetDistance calls reuse
 * that object's handle to score each test string. Every call frees its temporary buffer in a
 * finally block. Dispose or the finalizer frees the native object and zeroes the handle.
 */
using System;

namespace Zennetia.GeoBase.Indexes {
    public class WordLevenshtein : IDisposable {
        #region Properties
        internal IntPtr NativeHandle {
            get {
                return _nativeHandle;
            }
        }
        #endregion

        #region Fields
        private IntPtr _nativeHandle = IntPtr.Zero;

        public WordLevenshtein(String query, int maxEditDistance, int missingWordCost, int extraWordCost) {
            // maxEditDistance must be at least 1, while both word costs may be zero but not
            // negative.
            if (maxEditDistance <= 0) {
                throw new System.ArgumentOutOfRangeException("maxEditDistance", "maxEditDistance should be greater than zero");
            }
            if (missingWordCost < 0) {
                throw new System.ArgumentOutOfRangeException("missingWordCost", "missingWordCost shouldn't be negative");
            }
            if (extraWordCost < 0) {
                throw new System.ArgumentOutOfRangeException("extraWordCost", "extraWordCost shouldn't be negative");
            }

            IntPtr buffer = IntPtr.Zero;
            try {
                buffer = GBMarshal.StringToHGlobalAnsi(query);

                _nativeHandle = GBInterop.CreateWordLevenshtein(buffer, maxEditDistance, missingWordCost, extraWordCost);
            } finally {
				// Runs whether or not marshaling or creation threw.
				GBMarshal.FreeHGlobal(buffer);
            }
        }

        public int GetDistance(String test) {
            IntPtr buffer = IntPtr.Zero;
            try {
                buffer = GBMarshal.StringToHGlobalAnsi(test);

                return GBInterop.WordLevenshteinGetDistance(_nativeHandle, buffer);
            } finally {
                GBMarshal.FreeHGlobal(buffer);
            }
        }
        #endregion

        #region IDisposable
        public void Dispose() {
            Dispose(true);
            // The native object is already freed, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing) {
            // Because the handle is zeroed after freeing, repeated Dispose calls, or a finalizer
            // running after Dispose, free the native object only once.
            if (_nativeHandle != IntPtr.Zero) {
                GBInterop.FreeWordLevenshtein(_nativeHandle);
                _nativeHandle = IntPtr.Zero;
            }
        }

        ~WordLevenshtein() {
            Dispose(false);
        }
        #endregion
    }
}
