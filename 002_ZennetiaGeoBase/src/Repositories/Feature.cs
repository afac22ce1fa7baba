using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Repositories
{
	/// <summary> Set of supported repository features. </summary>
	[Unobfuscated]
	internal enum Feature
	{
		/// <summary>
		/// The set of repository features. The values are implicit and follow declaration order.
		/// </summary>
		Geocoder,
		Streets,
		ADAS,
		Cities,
		Line,
		MileMarker,
		PointAddress,
		POI,
		Polygon,
		Postcode,
		TMC,
		DDGC,
		Constraints,
		RTreeConstraints,
	}
}
