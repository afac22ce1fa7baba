/*
 * Usage record for one allocator, 4-byte packed; its type travels as an int holding an
 * AllocatorType character code.
 */
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase.Internal
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [MakeNativeStruct("allocatorinfo.h", "allocatorinfo_t")]
    public struct AllocatorInfo
    {
        [CustomNativeType("int")]
        public AllocatorType type;
        public ulong         usage;
        public int           numblocks;
    }
}
