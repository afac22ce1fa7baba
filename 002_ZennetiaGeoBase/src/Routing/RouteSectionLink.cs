/*
 * Serializable pair of a link id and a point index; the internal empty constructor leaves both at
 * zero.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	[JSONSerializable]
	public class RouteSectionLink
	{
		[Serialize]
		public ulong LinkId { get; set; }

		[Serialize]
		public int PointIndex { get; set; }

		internal RouteSectionLink()
		{
		}

		public RouteSectionLink(ulong linkId, int pointIndex)
		{
			LinkId = linkId;
			PointIndex = pointIndex;
		}
	}
}
