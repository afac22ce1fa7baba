namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// The scores of the parts of an address (IConfidenceProfile.PerfectConfidence).
	/// </summary>
	public class ConfidenceDetails
	{
		internal ConfidenceDetails(Pair<ConfidencePart, int>[] scores)
		{
			Scores = scores;
		}

		/// <summary>Each part and its score.</summary>
		public Pair<ConfidencePart, int>[] Scores { get; private set; }
	}
}
