/*
 * Map travel direction options, each carrying a path-like Description attribute string.
 */
using System.ComponentModel;

namespace Zennetia.Navigation.Constants
{
    public enum DirectionTravelType
    {
        [Description("type/direction_travel/up")]
        TravelUp,
        [Description("type/direction_travel/north")]
        TravelNorth
    }
}
