/*
 * Holds three double factors for controlled-access links, other links and a peripheral case;
 * sequential layout makes field order the memory order.
 */
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

#pragma warning disable 0169

namespace Zennetia.GeoBase.Routing
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	[MakeNativeStruct("CostModelData_gen.h", "CostModelDataControlledAccess")]
	[Unobfuscated]
	struct CostModelDataControlledAccess
	{
		public double ControlledAccessFactor;
		public double NonControlledAccessFactor;
		public double PeripheralFactor;
	}
}
