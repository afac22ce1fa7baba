namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// The scores of the parts of an address (IConfidenceProfile.PerfectConfidence).
	/// </summary>
	public class ConfidenceDetails
	{
	}
}
