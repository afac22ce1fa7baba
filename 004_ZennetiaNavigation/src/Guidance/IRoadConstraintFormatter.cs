/*
 * Renders one RoadConstraint as a display string.
 */
using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation.Guidance
{
    public interface IRoadConstraintFormatter
    {
        string Format(RoadConstraint roadConstraint);
    }
}
