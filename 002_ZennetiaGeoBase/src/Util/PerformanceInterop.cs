/*
 * Registers managed callbacks with the native library so its counters, timers and gauges report
 * into managed code. Each wrapper first rethrows any stored Settings.LoadError, then calls the
 * native setter, which returns an error code and message pointer through out parameters that go to
 * Error.HandleError. The function pointer handed over does not keep the delegate alive, so the
 * caller must hold its own reference as long as native code may call it.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Util
{
    [InteropClass]
    internal class PerformanceInterop
    {
        private const string pinvokeDll = "libgeobase.so";

        /// <summary>
        /// Runs before any native entry point of this class is used, so the library is initialized
        /// ahead of the first P/Invoke.
        /// </summary>
        static PerformanceInterop()
        {
            GBInterop.EnsureInitialized();
        }

        /// <summary>
        /// Native setter: takes the callback and reports failure through the two out parameters
        /// instead of a return value.
        /// </summary>
        [DllImport(pinvokeDll, EntryPoint = "_interop_SetCounterIncrementCallback")]
        private static extern void _interop_SetCounterIncrementCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)] PerformanceMonitor.NamedCallback callback,
            out GBError delegateError,
            out IntPtr delegateErrorMessage);

        [DllImport(pinvokeDll, EntryPoint = "_interop_SetCounterDecrementCallback")]
        private static extern void _interop_SetCounterDecrementCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)] PerformanceMonitor.NamedCallback callback,
            out GBError delegateError,
            out IntPtr delegateErrorMessage);

        [DllImport(pinvokeDll, EntryPoint = "_interop_SetTimerCallback")]
        private static extern void _interop_SetTimerCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)] PerformanceMonitor.ValueCallback callback,
            out GBError delegateError,
            out IntPtr delegateErrorMessage);

        [DllImport(pinvokeDll, EntryPoint = "_interop_SetGaugeCallback")]
        private static extern void _interop_SetGaugeCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)] PerformanceMonitor.ValueCallback callback,
            out GBError delegateError,
            out IntPtr delegateErrorMessage);

        /// <summary>
        /// The attribute lets this method catch an access violation raised in native code, which
        /// .NET Framework would otherwise not deliver to managed handlers.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SetCounterIncrementCallback(PerformanceMonitor.NamedCallback callback)
        {
            // A failure recorded when the native library was loaded is rethrown here, before any
            // native call is attempted.
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }

            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                _interop_SetCounterIncrementCallback(callback, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (AccessViolationException ex)
            {
                // Rethrown as a new exception carrying only the message, so the original stack
                // trace is not kept.
                throw new AccessViolationException(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Same sequence as SetCounterIncrementCallback, for the decrement callback.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SetCounterDecrementCallback(PerformanceMonitor.NamedCallback callback)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }

            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                _interop_SetCounterDecrementCallback(callback, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Same sequence, registering the callback native code uses to report timer values.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SetTimerCallback(PerformanceMonitor.ValueCallback callback)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }

            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                _interop_SetTimerCallback(callback, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Same sequence, registering the callback native code uses to report gauge levels.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void SetGaugeCallback(PerformanceMonitor.ValueCallback callback)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }

            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                _interop_SetGaugeCallback(callback, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (AccessViolationException ex)
            {
                throw new AccessViolationException(ex.Message);
            }
            finally
            {
            }
        }
    }
}
