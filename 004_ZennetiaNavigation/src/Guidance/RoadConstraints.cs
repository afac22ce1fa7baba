using System.Collections.Generic;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>A limit of the road a step runs on (height, weight...), for the formatter.</summary>
    public class RoadConstraint
    {
    }

    /// <summary>The limits of the roads of a step.</summary>
    public class RoadConstraints : List<RoadConstraint>
    {
    }
}
