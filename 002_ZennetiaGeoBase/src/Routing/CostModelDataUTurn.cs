/*
 * Holds a U-turn penalty, a one-byte allow flag and a dead-end behaviour.
 */
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

#pragma warning disable 0169

namespace Zennetia.GeoBase.Routing
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	[MakeNativeStruct("CostModelData_gen.h", "CostModelDataUTurn")]
	[Unobfuscated]
	struct CostModelDataUTurn
	{
		public uint UTurnPenalty;

		[CustomNativeType("bool")]
		[MarshalAs(UnmanagedType.I1)]
		public bool AllowUTurns;

		/// <summary>
		/// DeadendUTurnBehavior declares no underlying type, so it marshals as a four-byte int.
		/// </summary>
		public DeadendUTurnBehavior AllowUTurnsAtDeadend;
	}
}
