using System;
using Zennetia.GeoBase.InternalAPI.Routing;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
	/// <summary>
	/// One matrix cell: the distance, time, abstract cost and penalty code from one stop to
	/// another, with the cost types that were asked for and the transcoder that reads the penalty.
	/// </summary>
	public struct Cost
	{
		public CostType[] CostTypes;
		public double DistanceMeters;
		public double TimeSeconds;
		public UInt64 RawCost;
		public uint RawPenalty;
		public IPenaltyTranscoder Transcoder;

		public Cost(CostType[] costTypes, double distanceMeters, double timeSeconds, UInt64 rawCost, uint rawPenalty, IPenaltyTranscoder transcoder)
		{
			CostTypes = costTypes;
			DistanceMeters = distanceMeters;
			TimeSeconds = timeSeconds;
			RawCost = rawCost;
			RawPenalty = rawPenalty;
			Transcoder = transcoder;
		}
	}
}
