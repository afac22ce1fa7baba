/*
 * Collects general routing cost settings: six uint penalties and costs, a float ratio, nine
 * one-byte booleans and two uint times, in declaration order.
 */
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

#pragma warning disable 0169

namespace Zennetia.GeoBase.Routing
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	[MakeNativeStruct("CostModelData_gen.h", "CostModelDataGeneral")]
	[Unobfuscated]
	struct CostModelDataGeneral
	{
		public uint EnterRampPenalty;
		public uint IntersectionSurfaceStreetCost;
		public uint IntersectionFuncClassCost;
		public uint IntersectionCost;
		public uint MultiLinkConstraintPenaltyKiloSeconds;
		public uint EnterRoundaboutPenalty;

		public float ExtraProcessingRatio;

		/// <summary>
		/// Each bool is marshalled as one byte (I1), not the default four-byte Win32 BOOL, so
		/// offsets follow the declared sizes.
		/// </summary>
		[CustomNativeType("bool")]
		[MarshalAs(UnmanagedType.I1)]
		public bool PenalizePrivateRoads;
		[CustomNativeType("bool")]
		[MarshalAs(UnmanagedType.I1)]
		public bool StopsOnlyConnectToVehiclesAllowedLinks;
		[CustomNativeType("bool")]
		[MarshalAs(UnmanagedType.I1)]
		public bool EnhanceShortestRouting;
		[CustomNativeType("bool")]
		[MarshalAs(UnmanagedType.I1)]
		public bool EnableConstraints;
		[CustomNativeType("bool")]
		[MarshalAs(UnmanagedType.I1)]
		public bool UseTollRoads;
		[CustomNativeType("bool")]
		[MarshalAs(UnmanagedType.I1)]
		public bool PreemptiveConstraintLoading;
		[CustomNativeType("bool")]
		[MarshalAs(UnmanagedType.I1)]
		public bool BlackboxConstraints;
		[MarshalAs(UnmanagedType.I1)]
		public bool UseRtreeIndexForConstraints;
		[CustomNativeType("bool")]
		[MarshalAs(UnmanagedType.I1)]
		public bool EnableConstraintBoxes;

		/// <summary>
		/// The bools fill offsets 28 to 36 (six uints to 24, then the float), so three padding
		/// bytes place this uint at 40.
		/// </summary>
		public uint TurningFuncClassChangeTime;
		public uint EnterOrLeaveStreetTime;
	}
}
