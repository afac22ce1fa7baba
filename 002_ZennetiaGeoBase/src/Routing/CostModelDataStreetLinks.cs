/*
 * Groups street-link cost settings: a peripheral radius ratio with km bounds, five nested factor
 * structs stored inline, a non-penalized radius, an on-ramp percentage, an unpaved cost and a
 * one-byte flag.
 */
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

#pragma warning disable 0169

namespace Zennetia.GeoBase.Routing
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	[MakeNativeStruct("CostModelData_gen.h", "CostModelDataStreetLinks")]
	[Unobfuscated]
	struct CostModelDataStreetLinks
	{
		public double PeripheralRadiusRatio;
		public double PeripheralRadiusMaxKm;
		public double PeripheralRadiusMinKm;
		/// <summary>
		/// Nested structs embed by value, so FuncClassFactors' fixed-size arrays marshal inline
		/// here.
		/// </summary>
		public CostModelDataFuncClass FuncClassFactors;
		public CostModelDataRouteType RouteTypeFactors;
		public CostModelDataLaneCategory LaneCategoryFactors;
		public CostModelDataPreferred PreferredFactors;
		public CostModelDataControlledAccess ControlledAccessFactors;
		public double PeripheralNonpenalizedRadiusKm;
		public uint OnRampCostPercentage;
		public uint UnPavedCostPerBimeter;

		[CustomNativeType("bool")]
		[MarshalAs(UnmanagedType.I1)]
		public bool ObeyPreferredConstraints;
	}
}
