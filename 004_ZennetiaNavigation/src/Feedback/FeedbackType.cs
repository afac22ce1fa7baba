/*
 * Feedback categories numbered in listed order; Other is zero and the default.
 */
namespace Zennetia.Navigation.Feedback
{
    public enum FeedbackType
    {
        Other,
        Location,
        Route,
        RouteOverview,
        Street,
        SendLogs,
        SatisfactionSurvey
    }
}
