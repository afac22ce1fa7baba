/*
 * Callback signatures: a managed exception handler, an int action, and three cdecl callbacks that
 * unmanaged code can call with allocator info, allocation counters or a stack pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase.Internal
{
  	public delegate void ExceptionHandler(System.Exception ex);

    internal delegate void Action_int(int value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GetAllocInfoDelegate(AllocatorInfo info);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GetAllocationDataDelegate(AllocationData info);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GetTrackedAllocDelegate(IntPtr stack);
}
