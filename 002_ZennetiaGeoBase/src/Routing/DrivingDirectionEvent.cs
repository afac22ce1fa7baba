/*
 * A concrete driving event with no state of its own; it only forwards the intersection and
 * directions to DrivingEvent.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
    [Unobfuscated, JSONSerializable, JSONSerializeVersionSpecific(VersionLessThan = "3.5", RemoveSuffix = "Event")]
    public class DrivingDirectionEvent : DrivingEvent
    {
        #region Constructors

        public DrivingDirectionEvent(IntersectionDescription intr, Directions directions) : base(intr, directions) {}
                
        protected DrivingDirectionEvent() {}
            
        #endregion //Constructors
    }
}
