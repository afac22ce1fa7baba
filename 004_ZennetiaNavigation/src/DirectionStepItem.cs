using System;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Guidance;

namespace Zennetia.Navigation
{
    /// <summary>
    /// A step of the navigator's step list: the GeoBase direction (null for a turn the navigator
    /// inserted) and its guidance step.
    /// </summary>
    public class DirectionStepItem
    {
        public DirectionStepItem(Direction direction, Lazy<NavDirection> navDirection, bool isInserted = false)
        {
            Direction = direction;
            NavDirection = navDirection;
            IsInserted = isInserted;
        }

        public Direction Direction { get; }

        public Lazy<NavDirection> NavDirection { get; }

        public bool IsInserted { get; }
    }
}
