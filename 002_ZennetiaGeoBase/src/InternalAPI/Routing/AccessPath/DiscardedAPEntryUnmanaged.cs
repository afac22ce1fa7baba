/*
 * One discarded access path entry: stop and path indexes, approach flag, GBError reason, where 0
 * means None, and a 512-char message buffer.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.InternalAPI.Routing.AccessPath
{
    [MakeNativeStruct("routing/DiscardedAPEntry.h", "DiscardedAPEntry", "DiscardedAPEntry")]
    struct DiscardedAPEntryUnmanaged
    {
        public int StopIdx;
        public int PathIdx;
        public bool Approach;
        public GBError Reason;

        internal const int MessageSize = 512;

        [CustomNativeArray("char", MessageSize)]
        public IntPtr Message;
    }
}
