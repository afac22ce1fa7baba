/*
 * Backs the page for writing general feedback: the send command, or a "sendfeedback" StringMessage
 * arriving over the event bus, hands the current FeedbackModel to a SendFeedbackOperation and
 * marks the view model as sent so later requests are ignored. When the send task finishes, a
 * continuation on the UI scheduler posts a success or error toast and, on success only, pops the
 * page three seconds later. The instance registers itself with the event bus in its constructor,
 * and Dispose undoes that registration. The operation factory, the scheduler factory and an
 * invoker can be supplied by the caller; otherwise defaults are used.
 */
using System;
using System.Threading.Tasks;
using Zennetia.Navigation.Annotations;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Feedback;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.UI;
using Zennetia.Navigation.Automation.Event;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Ui.Event;
using Zennetia.Navigation.Xam;
using Xamarin.Forms;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.ViewModels.Feedback
{
    public class CreateGeneralFeedbackPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Makes a fresh SendFeedbackOperation for each send; the default uses the parameterless
        /// constructor.
        /// </summary>
        private readonly Func<SendFeedbackOperation> _sendOpFactory;
        /// <summary>
        /// Called inside SendFeedback, so the default captures the synchronization context of
        /// whichever thread runs the send.
        /// </summary>
        private readonly Func<TaskScheduler> _uiThreadSchedulerFactory;
        /// <summary>
        /// Optional; when set, sends triggered by a bus message run through it with Warning
        /// severity instead of directly.
        /// </summary>
        private IInvoker _invoker;

        /// <summary>
        ///     Event bus instance.
        /// </summary>
        /// <remarks>
        ///     This instance will be used for events for the life of the application.
        /// </remarks>
        [NotNull]
        private readonly IEventBus _eventBus;

        /// <summary>
        /// Holds the operation created by the most recent send; replaced on each call.
        /// </summary>
        [NotNull]
        private SendFeedbackOperation _sendFeedbackOperation;

        [NotNull]
        private FeedbackModel _feedback;

        /// <summary>
        /// Once true, SendFeedback logs and returns without sending again.
        /// </summary>
        private bool _wasSent;

        [NotNull]
        private Command _sendFeedbackCommand;

        /// <summary>
        ///     Command to handle the cancel button on the general feedback page.
        /// </summary>
        [NotNull]
        private Command _cancelEditCommand;

        public CreateGeneralFeedbackPageViewModel(IEventBus eventBus, Func<SendFeedbackOperation> sendOpFactory = null,
            Func<TaskScheduler> uiThreadScheduler = null,IInvoker invoker=null)
        {
            _eventBus = eventBus;
            _eventBus.Register(this);
            _sendFeedbackCommand = new Command(SendFeedback);
            _cancelEditCommand = new Command(CancelEdit);

            _sendOpFactory = sendOpFactory ?? (() => new SendFeedbackOperation());
            // TaskScheduler.FromCurrentSynchronizationContext throws InvalidOperationException
            // when the calling thread has no synchronization context, so with this default
            // SendFeedback must run on the UI thread.
            _uiThreadSchedulerFactory = uiThreadScheduler ?? (() => TaskScheduler.FromCurrentSynchronizationContext());
            _invoker = invoker;
        }

        /// <summary>
        /// Undoes the Register call made in the constructor, so this instance stops receiving
        /// StringMessage through Handle.
        /// </summary>
        public void Dispose()
        {
            _eventBus.Unregister(this);
        }

       /// <summary>
        ///     The feedback to be sent.
        /// </summary>
        public FeedbackModel Feedback
        {
            get { return _feedback; }
            set { SetProperty(ref _feedback, value); }
        }

        /// <summary>
        ///     A flag to indicate if this feedback has been sent to servers.
        /// </summary>
        public bool WasSent
        {
            get { return _wasSent; }
            set { SetProperty(ref _wasSent, value); }
        }

        /// <summary>
        ///     Binding property for the send feedback command
        /// </summary>
        [NotNull]
        public Command SendFeedbackCommand
        {
            get { return _sendFeedbackCommand; }
            set { SetProperty(ref _sendFeedbackCommand, value); }
        }

        private void SendFeedback()
        {
            if (WasSent)
            {
                Logger.Log("This general feeback has been sent, do not resend it");
                return;
            }
            // Set before the send starts, so a second command or bus message arriving while the
            // first is still running is rejected as well.
            WasSent = true;
            Logger.Log("SendFeedback - begin");

            if (Feedback != null)
            {
                Logger.Log("Going to send feedback");
                // Captured now, on the calling thread, so both continuations below run back on
                // that context.
                var uiThreadScheduler = _uiThreadSchedulerFactory();

                _sendFeedbackOperation = _sendOpFactory();
                var parentTask = _sendFeedbackOperation.SendFeedback(Feedback);

                var viewModel = this;
                // Exception is non-null only when the send task faulted; a canceled task has no
                // Exception and takes the success branch here.
                parentTask.ContinueWith(parentTask1 =>
                    {
                        _eventBus.Post(parentTask1.Exception == null
                            ? new ShowToast("feedback/general/sent",toastType:ToastType.success)
                            : new ShowToast("feedback/general/error",toastType:ToastType.error));

                        Logger.Log("Pop page, back to feedback main page when there is no exception");
                        if (parentTask1.Exception == null)
                        {
                            // Waits 3000 ms after the success toast, then posts PopPage on the UI
                            // scheduler with this view model as the page to remove.
                            Task.Delay(3000).ContinueWith(t => _eventBus.Post(new PopPage(viewModel)),
                                uiThreadScheduler);
                        }                   
                    },
                    uiThreadScheduler);
                // Posted as soon as the send has been started, before the task completes and
                // whether or not it later fails.
                _eventBus.Post(new FeedbackSentEvent());
            }
            Logger.Log("SendFeedback - end");
        }

        /*
      * C O M M A N D S
      */

       /// <summary>
        ///     Binding property for the cancel edit command
        /// </summary>
        [NotNull]
        public Command CancelEditCommand
        {
            get { return _cancelEditCommand; }
            set { SetProperty(ref _cancelEditCommand, value); }
        }

        /// <summary>
        /// Pops the page directly through App without sending anything or changing WasSent.
        /// </summary>
        protected virtual void CancelEdit(object value)
        {
            App.PopPage();
        }


        [Zennetia.Navigation.Event.Handle]
        public void Handle(StringMessage msgIn)
        {
            Logger.Log($"Received message '{msgIn.getMessage()}'");
            // Matches case-insensitively, so "SendFeedback" and "SENDFEEDBACK" both trigger a
            // send; any other text is logged and ignored.
            if (string.Equals(msgIn.getMessage(), "sendfeedback",StringComparison.OrdinalIgnoreCase))
            {
                Logger.Log("It is 'sendfeedback' message");
                // Both branches go through SendFeedbackCommand, so the WasSent guard in
                // SendFeedback still applies.
                if (_invoker != null)
                    _invoker.Run(() => SendFeedbackCommand.Execute(null),Logging.LogSeverity.Warning);
                else
                    SendFeedbackCommand.Execute(null);
            }
            else
            {
                Logger.Log("It is not 'sendfeedback' message, ignore it");
            }
        }
    }
}
