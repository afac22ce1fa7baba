namespace Zennetia.GeoBase
{
	/// <summary>
	/// A label of a labels table, as DataQuery.QueryLabels returns it: its text and where it
	/// stands, a point or the line it follows.
	/// </summary>
	public class LabelFeature : IMapFeature
	{
		internal unsafe LabelFeature(GBMarshalHelper.NativeFeature* feature)
		{
			if (feature->type == (int)FeatureType.Point)
			{
				var point = new PointFeature(feature);
				Name = point.Name;
				Points = new[] { point.Point };
			}
			else
			{
				var line = new Line(feature);
				Name = line.Name;
				Points = line.Geometries[0].Points;
			}
		}

		public string Name { get; private set; }

		public LatLon[] Points { get; private set; }
	}
}
