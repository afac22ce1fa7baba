/*
 * Exposes the native transactional-repository functions of libgeobase.so to managed code: opening
 * a repository file read-write or read-only, getting its database handle, and registering managed
 * callbacks for rectangle and nearest queries. All five wrappers follow one pattern. When
 * Settings.LoadError is set they throw it. Otherwise they call the extern function, pass the
 * returned GBError code and message pointer to Error.HandleError, and return any native result.
 * The static constructor runs GBInterop.EnsureInitialized before any member of the class is first
 * used, so callers need no setup step of their own.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;

using Zennetia.GeoBase.Database;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;


namespace Zennetia.GeoBase.Transactional
{
    [InteropClass]
    internal class TransactionalInterop
    {
        /// <summary>
        /// Shared library name used by every DllImport in this class; the runtime loads it when the
        /// first extern method is called.
        /// </summary>
        const String pinvokeDll = "libgeobase.so";

        static TransactionalInterop()
        {
            GBInterop.EnsureInitialized();
        }

        /// <summary>
        /// Each native signature here reports a GBError code and a char** message pointer through
        /// out parameters, besides any return value. DeclareNativeType records the C type of each
        /// argument.
        /// </summary>
        [DllImport(pinvokeDll)]
        extern static IntPtr _interop_GBTxOpenOrCreate(
            [DeclareNativeType("const char*")]
            IntPtr _filename,
            [Out]
            out GBError delegateError,
            [Out]
            [DeclareNativeType("char**")]
            out IntPtr delegateErrorMessage
        );

        [DllImport(pinvokeDll)]
        extern static IntPtr _interop_GBTxOpenReadOnly(
            [DeclareNativeType("const char*")]
            IntPtr _filename,
            [Out]
            out GBError delegateError,
            [Out]
            [DeclareNativeType("char**")]
            out IntPtr delegateErrorMessage
        );

        [DllImport(pinvokeDll)]
        extern static IntPtr _interop_GBTxGetDBHandle(
            [DeclareNativeType("TransactionalRepository*")]
            IntPtr gbtx,
            [Out]
            out GBError delegateError,
            [Out]
            [DeclareNativeType("char**")]
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// The delegate is marshaled as a native function pointer that the native repository keeps.
        /// That pointer stays usable only while the managed delegate is reachable, which is why
        /// TransactionalRepository stores its delegates in fields.
        /// </summary>
        [DllImport(pinvokeDll)]
        extern static void _interop_TransactionalRepository_SetRectangleQuery(
            [DeclareNativeType("TransactionalRepository*")]
            IntPtr repos,
            [MarshalAs(UnmanagedType.FunctionPtr)]
            QueryRectangleDelegate del,
            [Out]
            out GBError delegateError,
            [Out]
            [DeclareNativeType("char**")]
            out IntPtr delegateErrorMessage
        );

        [DllImport(pinvokeDll)]
        extern static void _interop_TransactionalRepository_SetNearestQuery(
            [DeclareNativeType("TransactionalRepository*")]
            IntPtr repos,
            [MarshalAs(UnmanagedType.FunctionPtr)]
            QueryNearestDelegate del,
            [Out]
            out GBError delegateError,
            [Out]
            [DeclareNativeType("char**")]
            out IntPtr delegateErrorMessage);

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe IntPtr GBTxOpenOrCreate(String filename)
        {
            // A recorded load error is rethrown as it is, so no native call is attempted once it
            // exists.
            if (Settings.LoadError == null)
            {
                try
                {
                    // The filename is UTF-8 encoded with a trailing zero byte to form a C string,
                    // and fixed pins the array so the pointer cannot move during the call. For
                    // example, "a.db" becomes four bytes plus a terminating zero.
                    fixed (byte* _filenamePtr = Encoding.UTF8.GetBytes(filename + "\0"))
                    {
                        GBError delegateError;
                        IntPtr delegateErrorMessage;
                        IntPtr returnVal = _interop_GBTxOpenOrCreate((IntPtr) _filenamePtr, out delegateError, out delegateErrorMessage);
                        Error.HandleError(delegateError, delegateErrorMessage);
                        return returnVal;
                    }
                }
                catch (AccessViolationException e)
                {
                    // A native access violation is rethrown as a new AccessViolationException
                    // carrying the original message. On .NET Framework, the
                    // HandleProcessCorruptedStateExceptions attribute is what lets this catch
                    // block receive such an exception at all.
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static unsafe IntPtr GBTxOpenReadOnly(String filename)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    // Same pinned, zero-terminated UTF-8 conversion as GBTxOpenOrCreate; only the
                    // native entry point differs.
                    fixed (byte* _filenamePtr = Encoding.UTF8.GetBytes(filename + "\0"))
                    {
                        GBError delegateError;
                        IntPtr delegateErrorMessage;
                        IntPtr returnVal = _interop_GBTxOpenReadOnly((IntPtr)_filenamePtr, out delegateError, out delegateErrorMessage);
                        Error.HandleError(delegateError, delegateErrorMessage);
                        return returnVal;
                    }
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static IntPtr GBTxGetDBHandle(
            IntPtr gbtx)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    var returnVal = default(IntPtr);
                    GBError delegateError;
                    IntPtr delegateErrorMessage;
                    // gbtx is the handle returned by one of the open functions. The result is the
                    // handle that TransactionalRepository wraps in a DBConnection.
                    returnVal = _interop_GBTxGetDBHandle(gbtx, out delegateError, out delegateErrorMessage);
                    Error.HandleError(delegateError, delegateErrorMessage);
                    return returnVal;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void TransactionalRepository_SetRectangleQuery(
            IntPtr repos,
            QueryRectangleDelegate del)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError delegateError;
                    IntPtr delegateErrorMessage;
                    // Registers del as the rectangle-query callback of the native repository
                    // behind repos; the caller must keep del alive afterwards.
                    _interop_TransactionalRepository_SetRectangleQuery(repos, del, out delegateError, out delegateErrorMessage);
                    Error.HandleError(delegateError, delegateErrorMessage);
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static void TransactionalRepository_SetNearestQuery(
            IntPtr repos,
            QueryNearestDelegate del)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError delegateError;
                    IntPtr delegateErrorMessage;
                    // Same registration as the rectangle case, for the nearest-query callback.
                    _interop_TransactionalRepository_SetNearestQuery(repos, del, out delegateError,
                        out delegateErrorMessage);
                    Error.HandleError(delegateError, delegateErrorMessage);
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
    }
}
