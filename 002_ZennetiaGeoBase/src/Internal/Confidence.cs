namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// How well an HMM geocoder result matches its query (StreetAddressMatch.confidence).
	/// </summary>
	public class Confidence
	{
	}
}
