/*
 * Map perspective options, 2.5D or 2D, each with a Description attribute string.
 */
using System.ComponentModel;

namespace Zennetia.Navigation.Constants
{
    public enum MapPerspectiveType
    {
        [Description("type/map_perspective/2_5")]
        TwoPointFiveD,
        [Description("type/map_perspective/2")]
        TwoD
    }
}
