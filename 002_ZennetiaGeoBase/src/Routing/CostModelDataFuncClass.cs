/*
 * Holds cost factors and thresholds for FCCount (5) classes plus a peripheral factor, in
 * sequential layout.
 */
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

#pragma warning disable 0169

namespace Zennetia.GeoBase.Routing
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	[MakeNativeStruct("CostModelData_gen.h", "CostModelDataFuncClass")]
	[Unobfuscated]
	struct CostModelDataFuncClass
	{
		public const int FCCount = 5;

		/// <summary>
		/// ByValArray with SizeConst marshals exactly FCCount elements inline, so the managed array
		/// should have that length.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = FCCount)]
		public double[] FcFactors;
		public double PeripheralFactor;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = FCCount)]
		public uint[] FcThresholds;
	}
}
