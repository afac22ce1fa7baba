/*
 * Builds FeedbackModel instances for general feedback, with or without a RouteInfo, or for a
 * marked location; sendLogs defaults to false.
 */
namespace Zennetia.Navigation.Feedback
{
    public interface IFeedbackModelFactory
    {
        FeedbackModel CreateGeneralFeedback(bool sendLogs = false);

        FeedbackModel CreateMarkedFeedback(IMarkLocationInfo feedbackInformation);

        FeedbackModel CreateGeneralFeedback(RouteInfo routeInformation, bool sendLogs = false);
    }
}
