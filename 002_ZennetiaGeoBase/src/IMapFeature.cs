namespace Zennetia.GeoBase
{
	/// <summary>
	/// A feature of the map that a query returns: a street, a POI or a GIS object.
	/// </summary>
	public interface IMapFeature
	{
	}
}
