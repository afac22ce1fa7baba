namespace Zennetia.GeoBase.Adas
{
	/// <summary>
	/// Slopes and Points are parallel arrays of equal length, built from the same record count.
	/// </summary>
	public class AdasInfo
	{
		//This class is only meant to be constructed internally
		internal AdasInfo(ulong link, ulong[] locations, float[] slopedata)
		{
			this.LinkID = link;
			// Each packed 64-bit location becomes one LatLon, keeping the order of the slope
			// array.
			Points = new LatLon[locations.Length];
			for (int i = 0; i < locations.Length; i++)
			{
				Points[i] = new LatLon(locations[i]);
			}
			// The array is kept as passed in, not copied.
			Slopes = slopedata;
		}

		/// <summary>
		/// The ID of the queried link.
		/// </summary>
		public ulong LinkID { get; private set; }

		/// <summary>
		/// The gradient of this section of the road. Given in %.
		/// </summary>
		public float[] Slopes { get; private set; }

		/// <summary>
		/// The locations of the slope points. "Points[i]" is the location at which "Slopes[i]" applies.
		/// </summary>
		public LatLon[] Points { get; private set; }

	}
}
