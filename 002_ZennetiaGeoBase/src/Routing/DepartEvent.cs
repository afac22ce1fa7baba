/*
 * Marks departure from a route stop; it adds nothing of its own, so construction and the stop
 * lookup come from ArriveOrDepartEvent.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
    [Unobfuscated, JSONSerializable]
    class DepartEvent : ArriveOrDepartEvent
    {        
        #region Constructors

        public DepartEvent(IntersectionDescription intr, Directions directions) : base(intr, directions) {}
                
        protected DepartEvent() {}
            
        #endregion //Constructors
    }
}
