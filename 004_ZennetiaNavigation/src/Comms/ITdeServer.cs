/*
 * Tde server calls for alerts since a given time, feedback upload and login, each reporting
 * through a typed completion handler, plus settable authorization.
 */
using System;
using Zennetia.Navigation.Feedback;

namespace Zennetia.Navigation.Comms
{
    public interface ITdeServer
    {
        Authorization Authorization { get; set; }

        IManageable GetAlerts(RequestAsyncCompletedEventHandler<NavigoAlertResponse> completionHandler, DateTime since);

        IManageable SendFeedback(RequestAsyncCompletedEventHandler<string> completionHandler, FeedbackModel feedback);

        /// <summary>
        /// Both expiry forms are optional, a DateTime and a uint count, defaulting to
        /// default(DateTime) and 0.
        /// </summary>
        IManageable Login(RequestAsyncCompletedEventHandler<LoginResponse> completionHandler, string username, string password, DateTime expiry = new DateTime(), uint expires = 0, bool isHighestPriority = false);
    }
}
