/*
 * Holds double factors for preferred and non-preferred links and a peripheral factor.
 */
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

#pragma warning disable 0169

namespace Zennetia.GeoBase.Routing
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	[MakeNativeStruct("CostModelData_gen.h", "CostModelDataPreferred")]
	[Unobfuscated]
	struct CostModelDataPreferred
	{
		public double PreferredFactor;
		public double NonPreferredFactor;
		public double PeripheralFactor;
	}
}
