using System;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
	/// <summary>
	/// The transcoder for matrices without penalties: every code is a factor of 1.
	/// </summary>
	public class NoPenaltyTranscoder : IPenaltyTranscoder
	{
		public float GetPenaltyFactor(DateTime moment, uint code)
		{
			return 1.0f;
		}

		public PenaltyTranscoderType GetTranscoderType()
		{
			return PenaltyTranscoderType.None;
		}
	}
}
