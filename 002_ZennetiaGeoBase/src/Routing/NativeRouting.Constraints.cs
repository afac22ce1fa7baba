using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase.Routing
{
	// The constraints the native router reports.
	internal partial class NativeRouting
	{
		/// <summary>
		/// The constraints of a native constraint list (a null-ended array of LinkConstraintData
		/// pointers whose first id is the link the constraint starts from), as managed objects.
		/// </summary>
		internal static unsafe List<ConstraintLinks> MarshalConstraints(IntPtr constraints)
		{
			var result = new List<ConstraintLinks>();
			if (constraints == IntPtr.Zero)
				return result;
			for (var entry = (IntPtr*)constraints; *entry != IntPtr.Zero; entry++)
			{
				var data = Marshal.PtrToStructure<UnmanagedLinkConstraintData>(*entry);
				var ids = new ulong[Math.Max(0, data.numIds - 1)];
				for (int i = 0; i < ids.Length; i++)
					ids[i] = (ulong)Marshal.ReadInt64(data.ids, (i + 1) * sizeof(ulong));
				var conditions = new List<ConditionBlock>();
				for (var block = data.blocks; block != IntPtr.Zero;)
				{
					var b = Marshal.PtrToStructure<SimpleConditionBlock>(block);
					conditions.Add(new ConditionBlock { blockType = (ConstraintBlockType)b.BlockType, blockValue = b.BlockValue });
					block = b.Next;
				}
				var from = data.numIds > 0 ? (ulong)Marshal.ReadInt64(data.ids) : 0;
				var roadEdit = (data.flags & (ushort)UnmanagedLinkConstraintData.Flags.RoadEdit) != 0;
				result.Add(new ConstraintLinks(from, data.speedMph, data.PenaltyCentiseconds, ids, data.isDynamic, roadEdit,
					data.startLocation, data.endLocation, conditions));
			}
			return result;
		}
	}
}
