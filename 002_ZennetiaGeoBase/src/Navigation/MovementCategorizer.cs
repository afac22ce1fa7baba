/*
 * Maps a navigation event to a MovementDescription, and from that to the name of a maneuver image.
 * Departures are checked first; then the event's direction type and turn direction pick the
 * description. Roundabout exits instead read the turn side from the RoundAboutMovement.
 * GetImageName adds left or right suffixes for freeway moves and a driving-side suffix for
 * roundabouts and U-turns. The driving side is cached per country and fetched from the current
 * thread's repository only when the event's country changes, so an instance keeps this state
 * between calls.
 */
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Navigation
{
    public class MovementCategorizer
    {
        /// <summary>
        /// Gets a textual description of the direction.
        /// </summary>
        public MovementDescription GetMovementDescription(Movement dir)
        {
            // Wraps the movement in an event with null as the second argument, so the result rests
            // on the movement alone.
            return GetMovementDescription(new NavigationEvent(dir, null));
        }

        /// <summary>
        /// Gets a textual description of the direction.
        /// </summary>
        internal MovementDescription GetMovementDescription(NavigationEvent ev)
        {
            return GetDescription(ev);
        }

        private MovementDescription GetDescription(NavigationEvent ev)
        {
            // Checked before the switch, so a departure wins whatever its direction type.
            if (ev.Dir.IsDeparture)
                return MovementDescription.Departure;

            switch (ev.DirectionType)
            {
                case DirectionType.RbExit:
                    // The cast requires every RbExit event to carry a RoundAboutMovement, and the
                    // turn side comes from it rather than from the event.
                    var roundAboutMovement = (RoundAboutMovement) ev.Dir;

                    switch (roundAboutMovement.TurnDirection)
                    {
                        case RoundAboutTurnDirection.Left:
                            return MovementDescription.RoundAboutLeft;
                        case RoundAboutTurnDirection.Right:
                            return MovementDescription.RoundAboutRight;
                        case RoundAboutTurnDirection.None:
                            return MovementDescription.RoundAboutStraight;
                        case RoundAboutTurnDirection.UTurn:
                            return MovementDescription.RoundAboutUTurn;
                        default:
                            return MovementDescription.Unknown;
                    }
                case DirectionType.Bear:
                    // For bear, turn, sharp and lane changes, None maps to Straight, Left to the
                    // left form, and any other value, Right included, to the right form.
                    switch (ev.TurnDirection)
                    {
                        case TurnDirection.None:
                            return MovementDescription.Straight;
                        case TurnDirection.Left:
                            return MovementDescription.BearLeft;
                        default:
                            return MovementDescription.BearRight;
                    }
                case DirectionType.Turn:
                    switch (ev.TurnDirection)
                    {
                        case TurnDirection.None:
                            return MovementDescription.Straight;
                        case TurnDirection.Left:
                            return MovementDescription.TurnLeft;
                        default:
                            return MovementDescription.TurnRight;
                    }
                case DirectionType.Sharp:
                    switch (ev.TurnDirection)
                    {
                        case TurnDirection.None:
                            return MovementDescription.Straight;
                        case TurnDirection.Left:
                            return MovementDescription.SharpLeft;
                        default:
                            return MovementDescription.SharpRight;
                    }
                case DirectionType.GetInLane:
                    switch (ev.TurnDirection)
                    {
                        case TurnDirection.None:
                            return MovementDescription.Straight;
                        case TurnDirection.Left:
                            return MovementDescription.ChangeLaneLeft;
                        default:
                            return MovementDescription.ChangeLaneRight;
                    }
                case DirectionType.UTurn:
                    return MovementDescription.UTurn;
                case DirectionType.Destination:
                    return MovementDescription.Arrival;

                case DirectionType.FwEnter:
                    return MovementDescription.EnterFreeway;
                case DirectionType.FwChange:
                    return MovementDescription.ChangeFreeway;
                case DirectionType.FwExit:
                    return MovementDescription.ExitFreeway;

                // Ferry events get Unknown, like unlisted types, which GetImageName turns into
                // 'container'.
                case DirectionType.TakeFerry:
                case DirectionType.DisembarkFerry:
                    return MovementDescription.Unknown;

                default:
                    return MovementDescription.Unknown;
            }
        }

        public string GetImageName(NavigationEvent ev)
        {
            switch (GetDescription(ev))
            {
                case MovementDescription.Arrival:
                    return "destination";
                case MovementDescription.BearLeft:
                    return "left_bear";
                case MovementDescription.BearRight:
                    return "right_bear";
                case MovementDescription.ChangeFreeway:
                    // Freeway exit reuses the change helper with a different root, giving
                    // 'fwy_exit_l', 'fwy_exit_r' or 'straight'.
                    return GetFreewayChangeString(ev, "fwy_change");
                case MovementDescription.ChangeLaneLeft:
                    return "left_lane";
                case MovementDescription.ChangeLaneRight:
                    return "right_lane";
                case MovementDescription.Departure:
                    // Departure shares the 'container' image with unknown movements.
                    return "container";
                case MovementDescription.EnterFreeway:
                    return GetFreewayEnterString(ev, "fwy_enter");
                case MovementDescription.ExitFreeway:
                    return GetFreewayChangeString(ev, "fwy_exit");
                case MovementDescription.RoundAboutLeft:
                    // Roundabout and U-turn names get '_lhd' or '_rhd'; a left exit in a
                    // left-driving country becomes 'left_round_lhd'.
                    return "left_round" + GetDrivingSideString(ev);
                case MovementDescription.RoundAboutRight:
                    return "right_round" + GetDrivingSideString(ev);
                case MovementDescription.RoundAboutStraight:
                    return "straight_round" + GetDrivingSideString(ev);
                case MovementDescription.RoundAboutUTurn:
                    return "around_round" + GetDrivingSideString(ev);
                case MovementDescription.SharpLeft:
                    return "left_sharp";
                case MovementDescription.SharpRight:
                    return "right_sharp";
                case MovementDescription.Straight:
                    return "straight";
                case MovementDescription.TurnLeft:
                    return "left";
                case MovementDescription.TurnRight:
                    return "right";
                case MovementDescription.UTurn:
                    return "uturn" + GetDrivingSideString(ev);
                default:
                    return "container";
            }
        }

        /// <summary>
        /// Asks the repository only when the country differs from the cached one, so a run of
        /// events in one country costs one lookup.
        /// </summary>
        void SetCountry(NavigationEvent ev)
        {
            Country country = ev.Country;
            if (country != m_country)
            {
                m_country = country;
                DrivingSide drivingSide = Repository.CurrentThreadRepository.GetDrivingSide(country);
                m_drivingSide = drivingSide;
            }
        }

        /// <summary>
        /// With these start values, a USA event uses right-hand driving without any lookup.
        /// </summary>
        private Country m_country = Country.USA;
        private DrivingSide m_drivingSide = DrivingSide.Right;

        private string GetDrivingSideString(NavigationEvent ev)
        {
            SetCountry(ev);
            switch (m_drivingSide)
            {
                case DrivingSide.Left:
                    return "_lhd";
                default:
                    return "_rhd";
            }
        }

        private string GetFreewayChangeString(NavigationEvent ev, string rootString)
        {
            switch (ev.TurnDirection)
            {
                case TurnDirection.None:
                    return "straight";
                case TurnDirection.Left:
                    return rootString + "_l";
                default:
                    return rootString + "_r";
            }
        }

        private string GetFreewayEnterString(NavigationEvent ev, string rootString)
        {
            // The side comes from the ramp exit angle, not the turn direction. A negative angle
            // gives '_l', a positive one '_r', and zero or no underlying direction gives
            // 'straight'; for example, -30 with 'fwy_enter' yields 'fwy_enter_l'.
            if (ev.Dir.Dir == null || ev.Dir.Dir.RampExitTurnAngle == 0)
                return "straight";

            if (ev.Dir.Dir.RampExitTurnAngle < 0)
                return rootString + "_l";
            return rootString + "_r";
        }
    }
}
