namespace Zennetia.GeoBase.Geocoding
{
	/// <summary>
	/// One source's part of a location search: it finds its results and can be cancelled.
	/// </summary>
	public abstract class LocationSearchOperation
	{
		public abstract LocationSearchResult FindResults();

		/// <summary>Asks the operation to stop; false when it can't be.</summary>
		public abstract bool TryCancel();
	}
}
