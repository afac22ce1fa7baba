/*
 * Exposes the native traffic engine in libgeobase.so to managed code as internal static methods,
 * one per native entry point, each paired with a private DllImport. Every wrapper follows the same
 * order: it rethrows any recorded library load failure, calls the native function, and then hands
 * the native error code and message to Error.HandleError before returning. Handles go out and come
 * back as IntPtr. The DeclareNativeType attributes name which native object each handle stands
 * for, which ties each Create call to the Load, Fill and Delete calls that take the same kind of
 * object.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Traffic
{
    [InteropClass]
    class TrafficInterop
    {
        /// <summary>
        /// Library name shared by every DllImport below; the runtime resolves it on the first call
        /// to any import, not when the class loads.
        /// </summary>
        const string pinvokeDll = "libgeobase.so";

        /// <summary>
        /// Under the .NET Framework's corrupted-state rules, this attribute is what lets the method
        /// catch an AccessViolationException raised inside the native call at all; every wrapper
        /// below carries it for the same reason.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr TrafficCreateUnmanaged()
        {
            // A failure recorded while loading the native library is rethrown here, so no native
            // entry point is reached after a failed load.
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            // Left unassigned on purpose; the out parameters of the import make both definitely
            // assigned once the call returns, before HandleError reads them.
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                IntPtr returnValue = default(IntPtr);
                // The handle returned is the Traffic* object that TrafficDeleteUnmanaged,
                // TrafficRegisterSource, TrafficFillLinkSpeedsMph and TrafficSetLinkSpeedOverride
                // take, per their annotations.
                returnValue = _interop_TrafficCreateUnmanaged(out delegateError, out delegateErrorMessage);
                // Runs before the return, so an error reported by the native side is checked by
                // Error.HandleError before the handle can reach the caller.
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (System.AccessViolationException avEx)
            {
                // A new exception thrown from managed code is an ordinary one, so callers without
                // the attribute can catch it; only the message of avEx carries over.
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// The EntryPoint string must match the exported symbol exactly; both out values are
        /// written by native code and are read only after the call returns.
        /// </summary>
        [DllImport(pinvokeDll, EntryPoint = "_interop_TrafficCreateUnmanaged")]
        private static extern IntPtr _interop_TrafficCreateUnmanaged(out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Takes the Traffic* handle kind that TrafficCreateUnmanaged returns.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void TrafficDeleteUnmanaged(IntPtr traffic)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                // No managed check is made on traffic, so whatever it holds, IntPtr.Zero included,
                // reaches native code as is.
                _interop_TrafficDeleteUnmanaged(traffic, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// DeclareNativeType only records the native type an IntPtr stands for; a custom attribute
        /// like this does not change marshaling, so the value still crosses as a plain
        /// pointer-sized number.
        /// </summary>
        [DllImport(pinvokeDll, EntryPoint = "_interop_TrafficDeleteUnmanaged")]
        private static extern void _interop_TrafficDeleteUnmanaged([DeclareNativeType("Traffic*")] IntPtr traffic, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Both handles are IntPtr, so swapping traffic and source still compiles; the order must
        /// stay traffic first and ITrafficSource* second to match the import.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void TrafficRegisterSource(IntPtr traffic, IntPtr source)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                _interop_TrafficRegisterSource(traffic, source, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_TrafficRegisterSource")]
        private static extern void _interop_TrafficRegisterSource([DeclareNativeType("Traffic*")] IntPtr traffic, [DeclareNativeType("ITrafficSource*")] IntPtr source, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// linkInfo must point to at least numLinkInfos LinkInfo records laid out one after another
        /// and kept in place for the whole call, since native code receives only the address and
        /// the count.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static unsafe void TrafficFillLinkSpeedsMph(IntPtr traffic, LinkInfo* linkInfo, int numLinkInfos)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                // The cast to void* only fits the untyped parameter of the import; the address
                // itself is unchanged.
                void* _linkInfo = linkInfo;
                _interop_TrafficFillLinkSpeedsMph(traffic, _linkInfo, numLinkInfos, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_TrafficFillLinkSpeedsMph")]
        private static extern unsafe void _interop_TrafficFillLinkSpeedsMph([DeclareNativeType("Traffic*")] IntPtr traffic, void* _linkInfo, int numLinkInfos, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Same pointer and count contract as TrafficFillLinkSpeedsMph, but the call goes to a
        /// single ITrafficSource* handle instead of a Traffic* object.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static unsafe void TrafficSourceFillLinkSpeedsMph(IntPtr source, LinkInfo* linkInfos, int numLinkInfos)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                void* _linkInfos = linkInfos;
                _interop_TrafficSourceFillLinkSpeedsMph(source, _linkInfos, numLinkInfos, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_TrafficSourceFillLinkSpeedsMph")]
        private static extern unsafe void _interop_TrafficSourceFillLinkSpeedsMph([DeclareNativeType("ITrafficSource*")] IntPtr source, void* _linkInfos, int numLinkInfos, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// The marshaler turns cb into a native function pointer that stays valid only while the
        /// delegate object is reachable from managed code, so the caller has to keep a reference to
        /// cb for as long as the returned wrapper handle is in use.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr ManagedSourceWrapperCreate(TrafficInfoDelegate cb)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                IntPtr returnValue = default(IntPtr);
                // The handle returned is the ManagedTrafficSource* kind that
                // ManagedSourceWrapperDelete takes.
                returnValue = _interop_ManagedSourceWrapperCreate(cb, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_ManagedSourceWrapperCreate")]
        private static extern IntPtr _interop_ManagedSourceWrapperCreate(TrafficInfoDelegate cb, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Pairs with ManagedSourceWrapperCreate through the ManagedTrafficSource* annotation.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void ManagedSourceWrapperDelete(IntPtr wrapper)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                _interop_ManagedSourceWrapperDelete(wrapper, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_ManagedSourceWrapperDelete")]
        private static extern void _interop_ManagedSourceWrapperDelete([DeclareNativeType("ManagedTrafficSource*")] IntPtr wrapper, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Creates the HistoricalTrafficSource* object that HistoricalTrafficLoadFile and
        /// HistoricalTrafficDelete take.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr HistoricalTrafficCreate()
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                IntPtr returnValue = default(IntPtr);
                returnValue = _interop_HistoricalTrafficCreate(out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_HistoricalTrafficCreate")]
        private static extern IntPtr _interop_HistoricalTrafficCreate(out GBError delegateError, out IntPtr delegateErrorMessage);

        [HandleProcessCorruptedStateExceptions]
        internal static void HistoricalTrafficDelete(IntPtr traff)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                _interop_HistoricalTrafficDelete(traff, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_HistoricalTrafficDelete")]
        private static extern void _interop_HistoricalTrafficDelete([DeclareNativeType("HistoricalTrafficSource*")] IntPtr traff, out GBError delegateError, out IntPtr delegateErrorMessage);

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe void HistoricalTrafficLoadFile(IntPtr traff, String fname)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                // The name is encoded as UTF-8 with a trailing zero byte, which gives native code
                // a C string; for example "a.gbd" becomes six bytes. fixed pins the array only for
                // this block, so native code may use the pointer only during the call. A null
                // fname concatenates to a lone terminator.
                fixed (byte* _fname = Encoding.UTF8.GetBytes(fname + '\0'))
                {
                    _interop_HistoricalTrafficLoadFile(traff, _fname, out delegateError, out delegateErrorMessage);
                    Error.HandleError(delegateError, delegateErrorMessage);
                }
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_HistoricalTrafficLoadFile")]
        private static extern unsafe void _interop_HistoricalTrafficLoadFile([DeclareNativeType("HistoricalTrafficSource*")] IntPtr traff, byte* _fname, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Creates the RealTimeTrafficSource* object that RealTimeAddEntry, RealTimeSetTrafficUnits
        /// and RealTimeTrafficSourceDelete take.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr RealTimeTrafficSourceCreate()
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                IntPtr returnValue = default(IntPtr);
                returnValue = _interop_RealTimeTrafficSourceCreate(out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_RealTimeTrafficSourceCreate")]
        private static extern IntPtr _interop_RealTimeTrafficSourceCreate(out GBError delegateError, out IntPtr delegateErrorMessage);

        [HandleProcessCorruptedStateExceptions]
        internal static void RealTimeTrafficSourceDelete(IntPtr source)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                _interop_RealTimeTrafficSourceDelete(source, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_RealTimeTrafficSourceDelete")]
        private static extern void _interop_RealTimeTrafficSourceDelete([DeclareNativeType("RealTimeTrafficSource*")] IntPtr source, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// startTime and endTime are annotated as OS_TIME_T and passed as 64-bit values without
        /// conversion; packed and mph also go through unchanged, so no range check is made on the
        /// managed side.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RealTimeAddEntry(IntPtr source, ulong startTime, ulong endTime, uint packed, int mph)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                _interop_RealTimeAddEntry(source, startTime, endTime, packed, mph, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_RealTimeAddEntry")]
        private static extern void _interop_RealTimeAddEntry([DeclareNativeType("RealTimeTrafficSource*")] IntPtr source, [DeclareNativeType("OS_TIME_T")] ulong startTime, [DeclareNativeType("OS_TIME_T")] ulong endTime, uint packed, int mph, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// SpeedUnit crosses as the integer value of its enum member, so the managed numbering has
        /// to agree with the native one.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void RealTimeSetTrafficUnits(IntPtr source, SpeedUnit units)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                _interop_RealTimeSetTrafficUnits(source, units, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_RealTimeSetTrafficUnits")]
        private static extern void _interop_RealTimeSetTrafficUnits([DeclareNativeType("RealTimeTrafficSource*")] IntPtr source, SpeedUnit units, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Sends a Traffic* handle and a RoutingStrategy* handle together;
        /// TrafficGetLinkSpeedOverride and TrafficRemoveLinkSpeedOverride later take that strategy
        /// handle alone.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static void TrafficSetLinkSpeedOverride(IntPtr traffic, IntPtr strategy)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                _interop_TrafficSetLinkSpeedOverride(traffic, strategy, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_TrafficSetLinkSpeedOverride")]
        private static extern void _interop_TrafficSetLinkSpeedOverride([DeclareNativeType("Traffic*")] IntPtr traffic, [DeclareNativeType("RoutingStrategy*")] IntPtr strategy, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Returns whatever pointer native code gives back for the strategy; no managed null check
        /// is made before it reaches the caller.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr TrafficGetLinkSpeedOverride(IntPtr strategy)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                IntPtr returnValue = default(IntPtr);
                returnValue = _interop_TrafficGetLinkSpeedOverride(strategy, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_TrafficGetLinkSpeedOverride")]
        private static extern IntPtr _interop_TrafficGetLinkSpeedOverride([DeclareNativeType("RoutingStrategy*")] IntPtr strategy, out GBError delegateError, out IntPtr delegateErrorMessage);

        [HandleProcessCorruptedStateExceptions]
        internal static void TrafficRemoveLinkSpeedOverride(IntPtr strategy)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                _interop_TrafficRemoveLinkSpeedOverride(strategy, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_TrafficRemoveLinkSpeedOverride")]
        private static extern void _interop_TrafficRemoveLinkSpeedOverride([DeclareNativeType("RoutingStrategy*")] IntPtr strategy, out GBError delegateError, out IntPtr delegateErrorMessage);

        /// <summary>
        /// Mirrors the HistoricalTraffic create, load and delete wrappers, but for the
        /// HistoricLinkTrafficSource* kind; the annotations mark the two handle kinds as distinct,
        /// even though both are IntPtr here.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr LinkHistoricalTrafficCreate()
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                IntPtr returnValue = default(IntPtr);
                returnValue = _interop_LinkHistoricalTrafficCreate(out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
                return returnValue;
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_LinkHistoricalTrafficCreate")]
        private static extern IntPtr _interop_LinkHistoricalTrafficCreate(out GBError delegateError, out IntPtr delegateErrorMessage);

        [HandleProcessCorruptedStateExceptions]
        internal static void LinkHistoricalTrafficDelete(IntPtr traff)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                _interop_LinkHistoricalTrafficDelete(traff, out delegateError, out delegateErrorMessage);
                Error.HandleError(delegateError, delegateErrorMessage);
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_LinkHistoricalTrafficDelete")]
        private static extern void _interop_LinkHistoricalTrafficDelete([DeclareNativeType("HistoricLinkTrafficSource*")] IntPtr traff, out GBError delegateError, out IntPtr delegateErrorMessage);

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe void LinkHistoricalTrafficLoadFile(IntPtr traff, String fname)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            try
            {
                // Builds the same zero-terminated UTF-8 name as HistoricalTrafficLoadFile, pinned
                // only for this call.
                fixed (byte* _fname = Encoding.UTF8.GetBytes(fname + '\0'))
                {
                    _interop_LinkHistoricalTrafficLoadFile(traff, _fname, out delegateError, out delegateErrorMessage);
                    Error.HandleError(delegateError, delegateErrorMessage);
                }
            }
            catch (System.AccessViolationException avEx)
            {
                throw new System.AccessViolationException(avEx.Message);
            }
            finally
            {
            }
        }

        [DllImport(pinvokeDll, EntryPoint = "_interop_LinkHistoricalTrafficLoadFile")]
        private static extern unsafe void _interop_LinkHistoricalTrafficLoadFile([DeclareNativeType("HistoricLinkTrafficSource*")] IntPtr traff, byte* _fname, out GBError delegateError, out IntPtr delegateErrorMessage);
        
        /// <summary>
        /// The static constructor runs before the first access to any member of this class, so
        /// GBInterop setup comes before every native call made here.
        /// </summary>
        static TrafficInterop()
        {
            GBInterop.EnsureInitialized();
        }
    }
}
