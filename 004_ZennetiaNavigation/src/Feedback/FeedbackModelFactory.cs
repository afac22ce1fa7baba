using System;
using TinyIoC;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Feedback
{
    /// <summary>
    /// Makes the driver's feedback, collected now: general feedback (with the app's logs when
    /// asked), feedback on a route (for its job), and a place marked on the map.
    /// </summary>
    public class FeedbackModelFactory : IFeedbackModelFactory
    {
        readonly IPreferenceService _preferences;

        public FeedbackModelFactory(IPreferenceService preferences)
        {
            _preferences = preferences;
        }

        public FeedbackModel CreateGeneralFeedback(bool sendLogs = false)
        {
            var container = TinyIoCContainer.Current;
            return new FeedbackModel
            {
                Type = FeedbackType.Other,
                LocalTimeCollected = DateTime.Now,
                Logs = sendLogs ? container.Resolve<ILogCenter>().Read(container.Resolve<ILoggingCache>(), _preferences.SendLogsMaxSizeBytes) : null,
            };
        }

        public FeedbackModel CreateGeneralFeedback(RouteInfo routeInformation, bool sendLogs = false)
        {
            var feedback = CreateGeneralFeedback(sendLogs);
            feedback.JobId = routeInformation?.JobId;
            return feedback;
        }

        /// <summary>The place in the middle of the map, for the job driven to.</summary>
        public FeedbackModel CreateMarkedFeedback(IMarkLocationInfo feedbackInformation)
        {
            var feedback = CreateGeneralFeedback(feedbackInformation.RouteInfo);
            feedback.Type = FeedbackType.Location;
            feedback.MarkedLocation = feedbackInformation.MapInformation.GetCenter();
            feedback.JobId = feedbackInformation.JobID ?? feedback.JobId;
            return feedback;
        }
    }
}
