using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Feedback
{
    /// <summary>
    /// Sends the driver's feedback to the back office. Feedback the server can't take now (it is
    /// not reached, or fails) is kept on the device and goes with the next sending.
    /// </summary>
    public class SendFeedbackOperation
    {
        readonly ITdeServer _tde;
        readonly FeedbackPersistence _persistence;

        public SendFeedbackOperation() : this(CommsLayer.Instance.Tde, FeedbackPersistence.ForApp())
        {
        }

        public SendFeedbackOperation(ITdeServer tde, FeedbackPersistence persistence)
        {
            _tde = tde;
            _persistence = persistence;
        }

        /// <summary>
        /// Sends the feedback, then the kept feedback. Fails when the feedback could not be sent
        /// (kept for later when the server was the cause).
        /// </summary>
        public Task SendFeedback(FeedbackModel feedback)
        {
            return Task.Run(() =>
            {
                try
                {
                    Send(feedback);
                }
                catch (CommsRequestException e) when (e.IsConnectionFailure || e.StatusCode >= 500)
                {
                    feedback.IsWaitingToBeSent = true;
                    _persistence.Save(feedback);
                    Logger.Log($"Feedback kept until the server takes it: {e.Message}");
                    throw;
                }
                if (feedback.PersistenceId != 0) _persistence.Delete(feedback.PersistenceId);
                SendKeptFeedback();
            });
        }

        /// <summary>Sends the kept feedback, oldest first, until the server fails; returns how many went.</summary>
        public int SendKeptFeedback()
        {
            var sent = 0;
            foreach (var feedback in _persistence.LoadAll().Where(f => f.IsWaitingToBeSent))
            {
                try
                {
                    Send(feedback);
                }
                catch (CommsRequestException e)
                {
                    Logger.Log($"Kept feedback still not sent: {e.Message}");
                    break;
                }
                _persistence.Delete(feedback.PersistenceId);
                sent++;
            }
            return sent;
        }

        void Send(FeedbackModel feedback)
        {
            var answer = new TaskCompletionSource<AsyncCompletedEventArgs<string>>();
            _tde.SendFeedback((sender, e) => answer.TrySetResult(e), feedback);
            var result = answer.Task.GetAwaiter().GetResult();
            if (result.Error != null) ExceptionDispatchInfo.Capture(result.Error).Throw();
            if (result.Cancelled) throw new TaskCanceledException("Sending feedback was cancelled.");
        }
    }
}
