/*
 * Pairs a constraint block type with its integer value.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	[JSONSerializable]
	public struct ConditionBlock
	{
		[Serialize]
		public ConstraintBlockType blockType;

		[Serialize]
		public int blockValue;
	}
}
