/*
 * Callback and record types for the B-tree and R-tree indexes. BTreeResult is cdecl so unmanaged
 * code can call it; BTreeUlongKeyValue pairs a 64-bit key with a 32-bit value; R-tree callbacks
 * receive IRTreeItem values, one variant also returning an abort flag.
 */
#region BTree

using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Indexes
{
    [Unobfuscated]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void BTreeResult(IntPtr btree, IntPtr data, object obj);

    [MakeNativeStruct("BTreeUlongKeyVal_gen.h", "BTreeUlongKeyValue")]
    struct BTreeUlongKeyValue
    {
        public ulong key;
        public uint value;
    }

    #endregion

    #region RTrees

    public delegate void RTreeResult(IRTreeItem item);

    public delegate void RTreeAbortableResult(IRTreeItem item, out bool abort);

    public struct RTreeDimension
    {
        public uint l;
        public uint h;
    }

    public interface IRTreeItem
    {
        RTreeRect BoundingBox { get; }
    }

    #endregion
}
