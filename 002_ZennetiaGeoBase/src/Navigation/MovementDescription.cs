using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Represents the different movement descriptions for a NavigationEvent. Examples include
    /// MovementDescription.Straight which refers to traveling straight on a road, and
    /// MovemetnDescription.RoundAboutRight which refers to taking the exit to the right
    /// at a roundabout.
    /// </summary>
    public enum MovementDescription
    {
        /// <summary>
        /// The user has arrived at their destination
        /// </summary>
        Arrival,
        /// <summary>
        /// The user should bear left onto a link that meets the one they are currently traveling on.
        /// </summary>
        BearLeft,
        /// <summary>
        /// The user should bear right onto a link that meets the one they are currently traveling on.
        /// </summary>
        BearRight,
        /// <summary>
        /// The user should proceed directly ahead onto an on-ramp or other freeway.
        /// </summary>
        ChangeFreeway,
        /// <summary>
        /// The user should change to a lane on their left.
        /// </summary>
        ChangeLaneLeft,
        /// <summary>
        /// The user should change to a lane on their right.
        /// </summary>
        ChangeLaneRight,
        /// <summary>
        /// The user should depart from their position coordinate.
        /// </summary>
        Departure,
        /// <summary>
        /// The user should enter a freeway or on-ramp from the link they are currently on.
        /// </summary>
        EnterFreeway,
        /// <summary>
        /// The user should exit from a freeway or off-ramp that they are currently on.
        /// </summary>
        ExitFreeway,
        /// <summary>
        /// The user should take the left exit out of the round-about.
        /// </summary>
        RoundAboutLeft,
        /// <summary>
        /// The user should take the right exit out of the round-about.
        /// </summary>
        RoundAboutRight,
        /// <summary>
        /// The user should take the exit straight ahead out of the round-about.
        /// </summary>
        RoundAboutStraight,
        /// <summary>
        /// The user should travel around the circle of the round-about.
        /// </summary>
        RoundAboutUTurn,
        /// <summary>
        /// The user should take a sharp left turn.
        /// </summary>
        SharpLeft,
        /// <summary>
        /// The user should take a sharp right turn.
        /// </summary>
        SharpRight,
        /// <summary>
        /// The user should proceed directly ahead onto a new section of road.
        /// </summary>
        Straight,
        /// <summary>
        /// The user should turn left onto an intersecting link.
        /// </summary>
        TurnLeft,
        /// <summary>
        /// The user should turn right onto an intersecting link.
        /// </summary>
        TurnRight,
        /// <summary>
        /// The user should use a link to turn back the way they came.
        /// </summary>
        UTurn,
        /// <summary>
        /// The user has reached a point where their next instruction is unknown,
        /// this may range from off-road navigation to an unsupported routing location.
        /// </summary>
        Unknown,
    }
}
