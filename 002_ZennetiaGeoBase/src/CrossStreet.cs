using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// A street that crosses another, and where they meet.
	/// </summary>
	[JSONSerializable]
	public class CrossStreet
	{
		[Serialize]
		public Street Street { get; private set; }

		[Serialize]
		public LatLon Intersection { get; private set; }

		private CrossStreet()
		{
		}

		public CrossStreet(Street street, LatLon intersection)
		{
			Street = street;
			Intersection = intersection;
		}
	}
}
