/*
 * Constants and a callback type for the database layer. DBOpenFlags are combinable bits,
 * SL_DataType names value kinds, and SL_Result lists status codes. SL_ReturnResults is a callback
 * given a count plus pointers to values and column names.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Database {
    [Unobfuscated]
    [Flags]
    internal enum DBOpenFlags {
        /// <summary>
        /// Bits combine with |, so OPEN_READWRITE | OPEN_CREATE is 6. Values 32 to 128 are unused.
        /// </summary>
        OPEN_READONLY = 1,
        OPEN_READWRITE = 2,
        OPEN_CREATE = 4,
        OPEN_DELETEONCLOSE = 8,
        OPEN_EXCLUSIVE = 16,
        OPEN_MAIN_DB = 256,
        OPEN_TEMP_DB = 512,
        OPEN_TRANSIENT_DB = 1024,
        OPEN_MAIN_JOURNAL = 2048,
        OPEN_TEMP_JOURNAL = 4096,
        OPEN_SUBJOURNAL = 8192,
        OPEN_MASTER_JOURNAL = 16384,
    }

    [Unobfuscated]
    internal enum SL_DataType {
        Integer = 1,
        Float = 2,
        Blob = 4,
        Null = 5,
        /// <summary>
        /// Text is 3 although it is declared last. The explicit values count, not the order.
        /// </summary>
        Text = 3,
    }

    internal enum SL_Result {
        OK = 0,
        ERROR = 1,
        INTERNAL = 2,
        PERM = 3,
        ABORT = 4,
        BUSY = 5,
        LOCKED = 6,
        NOMEM = 7,
        READONLY = 8,
        INTERRUPT = 9,
        IOERR = 10,
        CORRUPT = 11,
        NOTFOUND = 12,
        FULL = 13,
        CANTOPEN = 14,
        PROTOCOL = 15,
        EMPTY = 16,
        SCHEMA = 17,
        TOOBIG = 18,
        CONSTRAINT = 19,
        MISMATCH = 20,
        MISUSE = 21,
        NOLFS = 22,
        AUTH = 23,
        FORMAT = 24,
        RANGE = 25,
        NOTADB = 26,
        /// <summary>
        /// ROW and DONE sit at 100 and 101, apart from the codes 0 to 26.
        /// </summary>
        ROW = 100,
        DONE = 101,
    }

    /// <summary>
    /// Native code calls this with Cdecl, so a delegate handed out must stay referenced while
    /// native code may call it.
    /// </summary>
    [Unobfuscated]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate SL_Result SL_ReturnResults(IntPtr unused, int argc, IntPtr argv, IntPtr colnames);
}
