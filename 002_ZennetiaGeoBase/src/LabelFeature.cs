namespace Zennetia.GeoBase
{
	/// <summary>
	/// A label of a labels table, as DataQuery.QueryLabels returns it.
	/// </summary>
	public class LabelFeature : IMapFeature
	{
	}
}
