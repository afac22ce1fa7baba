using System;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// A point of interest serialized to JSON through its [Serialize] fields; Name and Phone stay
    /// null unless set.
    /// </summary>
    [JSONSerializable]
    public class Poi
        : IMapFeature
    {
        /// <summary>
        /// The POI Location.
        /// </summary>
        [Serialize]
        public LatLon Location;
        /// <summary>
        /// The POI Type.
        /// </summary>
        [Serialize]
        public PoiType Type;
        /// <summary>
        /// For restaurant POIs, this identifies the type of food.
        /// </summary>
        [Serialize]
        public PoiRestaurantType FoodType;
        /// <summary>
        /// The name of the POI.
        /// </summary>
        [Serialize]
        public string Name = null;
        /// <summary>
        /// The phone number of the POI.
        /// </summary>
        [Serialize]
        public string Phone = null;
        /// <summary>
        /// Creates a string containing the POI Name, Phone and Location.
        /// </summary>
        /// <returns>The formatted string.</returns>
        public override string ToString()
        {
            // Null Name or Phone fields format as empty text, so a bare entry prints as " () - "
            // followed by the location.
            return string.Format("{0} ({1}) - {2}",
                Name, Phone, Location);
        }
    }
}
