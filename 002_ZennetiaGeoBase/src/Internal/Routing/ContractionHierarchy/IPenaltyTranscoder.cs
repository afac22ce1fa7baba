using System;
using Zennetia.GeoBase.Concurrency;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
    /// <summary>
    /// Turns a penalty code into a travel factor for a given time.
    /// </summary>
    public interface IPenaltyTranscoder
    {
        /// <summary>
        /// @return if the type is of ApproximatedHistoricalTraffic then return[0.5, 7.0],
        /// else return 1.0. The 1.0 is a default value.
        /// </summary>
        float GetPenaltyFactor(DateTime moment, uint code);

        PenaltyTranscoderType GetTranscoderType();
    }
}

namespace Zennetia.GeoBase.Internal.Routing
{
    /// <summary>
    /// Kind of penalty transcoder.
    /// </summary>
    public enum PenaltyTranscoderType
    {
        None,
        ApproximatedHistoricalTraffic
    }
}
