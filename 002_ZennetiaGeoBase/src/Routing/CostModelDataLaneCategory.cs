/*
 * Holds the Lc3, Lc2 and Lc1 factors, declared in descending order, then a peripheral factor.
 */
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

#pragma warning disable 0169

namespace Zennetia.GeoBase.Routing
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	[MakeNativeStruct("CostModelData_gen.h", "CostModelDataLaneCategory")]
	[Unobfuscated]
	struct CostModelDataLaneCategory
	{
		public double Lc3Factor;
		public double Lc2Factor;
		public double Lc1Factor;
		public double PeripheralFactor;
	}
}
