using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// A waypoint note signifies that the route passes over a waypoint, 
    /// For instance a town or a chokepoint, it is very useful for an 
    /// operator of the route to be able to identify a note as being "special"
    /// However the application decides what a waypoint is, not the routing
    /// engine.
    /// </summary>
    [JSONSerializable]
    [Serializable]
    public class WayPointNote : Note
    {
        /// <summary>
        /// Element identifier used when this note is written into XML directions.
        /// </summary>
        override public string XmlDirectionId { get { return "gb_waypoint"; } }
        internal WayPointNote(WayPointEvent ev) : base(ev) { }
        /// <summary>
        /// Parameterless constructor kept private; it can only be called from inside this class.
        /// </summary>
        private WayPointNote() { }
    }
}
