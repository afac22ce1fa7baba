/*
 * Feedback subtypes numbered 0 to 8. BadRouteAndIncorrectDestination is its own value, 8, not a
 * combination of two others.
 */
namespace Zennetia.Navigation.Feedback
{
    public enum FeedbackSubtype
    {
        Other,
        LocationCorrection,
        SpeedLimitCorrection,
        RoadClosed,
        PositiveFeedback,
        NegativeFeedback,
        BadRoute,
        IncorrectDestination,
        BadRouteAndIncorrectDestination
    }
}
