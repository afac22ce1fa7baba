namespace Zennetia.GeoBase.Traffic
{
	/// <summary>
	/// Interface for traffic source providers that can look up multiple TMCs in one go.
	/// </summary>
	public interface IBatchTrafficSource : IGenericTrafficSource
	{
		/// <summary>
		/// Sets speeds on the request's items in one pass instead of separate lookups.
		/// </summary>
		void GetTraffic(ITrafficRequest request);
	}
}
