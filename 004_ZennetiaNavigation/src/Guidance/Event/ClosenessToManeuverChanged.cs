namespace Zennetia.Navigation.Guidance.Event
{
    /// <summary>The vehicle came close to (or moved away from) the next manoeuvre.</summary>
    public class ClosenessToManeuverChanged
    {
        public ClosenessToManeuverChanged(bool isCloseToManeuver)
        {
            IsCloseToManeuver = isCloseToManeuver;
        }

        public bool IsCloseToManeuver { get; }
    }
}
