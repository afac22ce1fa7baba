using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Feedback;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Ui.Event;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.ViewModels.Feedback
{
    /// <summary>
    /// The feedback page: general feedback (its own page), the marked places kept on the device,
    /// sending the logs, and the satisfaction survey where the survey is supported.
    /// </summary>
    public class FeedbackPageViewModel : BaseViewModel
    {
        readonly IEventBus _eventBus;
        readonly IPreferenceService _preferences;
        readonly IInvoker _invoker;
        readonly FeedbackPersistence _persistence;
        readonly Func<SendFeedbackOperation> _sendOperation;

        public FeedbackPageViewModel(IEventBus eventBus, ITranslator translator, IPreferenceService preferences, IInvoker invoker,
            FeedbackPersistence persistence, Func<SendFeedbackOperation> sendOperation)
        {
            _eventBus = eventBus;
            Translator = translator;
            _preferences = preferences;
            _invoker = invoker;
            _persistence = persistence;
            _sendOperation = sendOperation;
            DisplayGeneralFeedbackPageCommand = new Command(DisplayGeneralFeedbackPage);
            // The locations page shares this page's bus, translator, invoker, store and send
            // factory. Its reverse geocoder is resolved from the container each time the command
            // runs.
            DisplayMarkedLocationsFeedbackPageCommand = new Command(() => App.PushPage(new FeedbackLocationsPage
            {
                BindingContext = new FeedbackLocationsPageViewModel(_eventBus, Translator, _invoker, _persistence, _sendOperation,
                    TinyIoC.TinyIoCContainer.Current.Resolve<Guidance.IReverseGeoCoder>())
            }));
            SendLogsCommand = new Command(SendLogs);
            // This command only logs. The survey is shown only where
            // ShouldDisplaySatisfactionSurvey holds.
            DisplayUserSurveyCommand = new Command(() => Logger.Log("The satisfaction survey is not supported here."));
        }

        public ITranslator Translator { get; }

        public IEventBus GetEventBus() => _eventBus;

        /// <summary>Marked places kept on the device and not sent yet.</summary>
        public int MarkedLocationCount => _persistence.LoadAll().Count(f => f.Type == FeedbackType.Location && !f.IsWaitingToBeSent);

        /// <summary>
        /// Reads the whole store again on every get, through MarkedLocationCount.
        /// </summary>
        public bool HasMarkedLocations => MarkedLocationCount > 0;

        public bool IsWebSurveyEnabled => _preferences.ShouldEnableWebUserSatisfactionSurvey;

        /// <summary>
        /// Needs both the preference and platform support for the survey.
        /// </summary>
        public bool ShouldDisplaySatisfactionSurvey => IsWebSurveyEnabled && App.IsUsabillaSupported();

        public ICommand DisplayGeneralFeedbackPageCommand { get; }

        public ICommand DisplayMarkedLocationsFeedbackPageCommand { get; }

        public ICommand SendLogsCommand { get; }

        public ICommand DisplayUserSurveyCommand { get; }

        void DisplayGeneralFeedbackPage()
        {
            // Each opening starts a new feedback of type Other, stamped with the local time at
            // which the page opened.
            var viewModel = new CreateGeneralFeedbackPageViewModel(_eventBus, _sendOperation, invoker: _invoker)
            {
                Feedback = new FeedbackModel { Type = FeedbackType.Other, LocalTimeCollected = DateTime.Now }
            };
            App.PushPage(new CreateGeneralFeedbackPage(viewModel));
        }

        void SendLogs()
        {
            // Log feedback has its own type, so the marked-locations filter never lists it.
            var feedback = new FeedbackModel
            {
                Type = FeedbackType.SendLogs,
                LocalTimeCollected = DateTime.Now,
                Logs = TinyIoC.TinyIoCContainer.Current.Resolve<ILogCenter>().Read(TinyIoC.TinyIoCContainer.Current.Resolve<ILoggingCache>(), _preferences.SendLogsMaxSizeBytes),
            };
            // Nothing is stored or reloaded here; the outcome is only reported by toast.
            _sendOperation().SendFeedback(feedback).ContinueWith(task => _eventBus.Post(task.Exception == null
                ? new ShowToast("feedback/logs/sent", toastType: ToastType.success)
                : new ShowToast("feedback/general/error", toastType: ToastType.error)));
        }
    }
}
