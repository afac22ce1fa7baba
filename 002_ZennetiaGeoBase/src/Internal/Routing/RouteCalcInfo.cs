/*
 * Counters gathered during a route calculation, all plain ints: links evaluated, universes,
 * appearances and constraint reruns.
 */
#region Using Directives


#endregion

namespace Zennetia.GeoBase.Internal.Routing
{
    /// <summary>
    /// Telemetry about route calculations.
    /// </summary>
    [MakeNativeStruct("routing/routecalcinfo_gen.h", "RouteCalcInfo")]
    struct RouteCalcInfo
    {
        #region Int Properties

        public int LinksEvaluated;
        public int Universes;
        public int Appearances;
        public int ConstraintReruns;

        #endregion
    }
}
