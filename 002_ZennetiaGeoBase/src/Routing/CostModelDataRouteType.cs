/*
 * Holds a factor for each of Rt1 to Rt6, one for RtNa and a peripheral factor: eight doubles, 64
 * bytes.
 */
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

#pragma warning disable 0169

namespace Zennetia.GeoBase.Routing
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	[MakeNativeStruct("CostModelData_gen.h", "CostModelDataRouteType")]
	[Unobfuscated]
	struct CostModelDataRouteType
	{
		public double Rt1Factor;
		public double Rt2Factor;
		public double Rt3Factor;
		public double Rt4Factor;
		public double Rt5Factor;
		public double Rt6Factor;
		public double RtNaFactor;
		public double PeripheralFactor;
	}
}
