/*
 * Marks arrival at a route stop; it adds nothing of its own, so construction and the stop lookup
 * come from ArriveOrDepartEvent.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
    [Unobfuscated, JSONSerializable]
    class ArriveEvent : ArriveOrDepartEvent
    {        
        #region Constructors

        public ArriveEvent(IntersectionDescription intr, Directions directions) : base(intr, directions) {}
                
        protected ArriveEvent() {}
            
        #endregion //Constructors
    }
}
