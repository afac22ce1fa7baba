using System.Runtime.InteropServices;


namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Overall counters for allocations in the memory manager system. Not all systems will have these values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [MakeNativeStruct("allocationdata.h","allocationdata_t")]
    public struct AllocationData
    {
        /// <summary>
        /// Field order and types must match the native allocationdata_t, since the struct is
        /// sequential with 4-byte packing.
        /// </summary>
        [CustomNativeType("unsigned int")]
        public uint freeBlock;
        [CustomNativeType("unsigned int")]
        public uint normalBlock;
        [CustomNativeType("unsigned int")]
        public uint crtBlock;
        [CustomNativeType("unsigned int")]
        public uint ignoreBlock;
        [CustomNativeType("unsigned int")]
        public uint clientBlock;
    }
}
