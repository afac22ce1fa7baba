/*
 * Shared base for arrival and departure events, which expose the route stop of their stop
 * intersection.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
    [Unobfuscated, JSONSerializable]
    public class ArriveOrDepartEvent : DrivingEvent
    {        
        #region Constructors

        internal ArriveOrDepartEvent(IntersectionDescription intrDesc, Directions directions) : base(intrDesc, directions) {}
                
        protected ArriveOrDepartEvent() {}
            
        #endregion //Constructors

        #region Properties
             
        /// <summary>
        /// Hides the base RouteStop; if the intersection is not a StopIntersection, the as-cast
        /// gives null and reading EndPoint throws.
        /// </summary>
        internal new RouteStop RouteStop { get { return (base.inter.IntersectionAppearance.Inter as StopIntersection).EndPoint; } }

        #endregion //Properties
    }
}
