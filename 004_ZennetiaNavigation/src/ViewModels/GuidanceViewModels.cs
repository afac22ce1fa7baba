using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Feedback;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.RouteReporting.NavMon;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Ui.Event;

namespace Zennetia.Navigation.ViewModels
{
    /// <summary>The load the vehicle carries, on the guidance.</summary>
    public class LoadTypeViewModel : BaseViewModel
    {
    }

    /// <summary>The route's details panel of the guidance.</summary>
    public class RouteDetailsViewModel : BaseViewModel, IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>A place shown on the guidance (the destination).</summary>
    public class NavSiteViewModel : BaseViewModel
    {
        NavSite _navSite;

        public NavSite NavSite
        {
            get => _navSite;
            set => SetProperty(ref _navSite, value);
        }
    }

    /// <summary>
    /// The driver's word on the route just driven, for the route's job: handed to NavMon's route
    /// feedback (its pending list), and sent to the back office as feedback of the route type, kept
    /// on the device while the server can't take it (as general feedback is).
    /// </summary>
    public abstract class RouteFeedbackViewModel : BaseViewModel
    {
        readonly Action _close;
        readonly Lazy<IRouteFeedback> _routeFeedback;
        readonly IFeedbackModelFactory _feedbackModelFactory;
        readonly IEventBus _eventBus;
        readonly INavigationManager _navigationManager;

        protected RouteFeedbackViewModel(GuidanceViewModel guidance, Action close, Lazy<IRouteFeedback> routeFeedback,
            IFeedbackModelFactory feedbackModelFactory, IEventBus eventBus, INavigationManager navigationManager,
            IPreferenceService preferences, IPlatform platform)
        {
            _close = close;
            _routeFeedback = routeFeedback;
            _feedbackModelFactory = feedbackModelFactory;
            _eventBus = eventBus;
            _navigationManager = navigationManager;
            SendFeedbackCommand = new Command(Send);
            CancelFeedbackCommand = new Command(() => _close());
        }

        public ICommand SendFeedbackCommand { get; }

        public ICommand CancelFeedbackCommand { get; }

        protected abstract RouteFeedbackData Feedback();

        protected abstract FeedbackSubtype Subtype { get; }

        /// <summary>
        /// Null when there is no destination, so the feedback then carries no job.
        /// </summary>
        protected string JobId => _navigationManager.Destination.Match(d => d.JobId, () => null);

        void Send()
        {
            var data = Feedback();
            // NavMon's pending list gets the data before the back-office send starts. The Lazy
            // value is created on the first send.
            _routeFeedback.Value.AddToPendingList(data);
            // Starts from general feedback for the job and is then retyped as Route with this
            // view's subtype.
            var feedback = _feedbackModelFactory.CreateGeneralFeedback(new RouteInfo { JobId = data.JobId });
            feedback.Type = FeedbackType.Route;
            feedback.Subtype = Subtype;
            // The comment is never null: positive feedback carries none and is sent with an empty
            // one.
            feedback.Comment = data.Comment ?? string.Empty;
            // The send is not awaited. The toast is posted from the continuation after the view
            // has already closed.
            new SendFeedbackOperation().SendFeedback(feedback).ContinueWith(task => _eventBus.Post(task.Exception == null
                ? new ShowToast("feedback/general/sent", toastType: ToastType.success)
                : new ShowToast("feedback/general/error", toastType: ToastType.error)));
            // Closes straight away, whatever the send's outcome turns out to be.
            _close();
        }
    }

    public class PositiveRouteFeedbackViewModel : RouteFeedbackViewModel
    {
        public PositiveRouteFeedbackViewModel(GuidanceViewModel guidance, Action close, Lazy<IRouteFeedback> routeFeedback,
            IFeedbackModelFactory feedbackModelFactory, IEventBus eventBus, INavigationManager navigationManager,
            IPreferenceService preferences, IPlatform platform)
            : base(guidance, close, routeFeedback, feedbackModelFactory, eventBus, navigationManager, preferences, platform)
        {
        }

        protected override RouteFeedbackData Feedback() => new RouteFeedbackData { JobId = JobId, IsPositive = true };

        protected override FeedbackSubtype Subtype => FeedbackSubtype.PositiveFeedback;
    }

    public class NegativeRouteFeedbackViewModel : RouteFeedbackViewModel
    {
        /// <summary>
        /// The negative form starts visible.
        /// </summary>
        bool _isVisible = true;
        bool _badRoute;
        bool _badDestination;
        string _message = string.Empty;

        public NegativeRouteFeedbackViewModel(GuidanceViewModel guidance, Action close, Lazy<IRouteFeedback> routeFeedback,
            IFeedbackModelFactory feedbackModelFactory, IEventBus eventBus, INavigationManager navigationManager,
            IPreferenceService preferences, IPlatform platform)
            : base(guidance, close, routeFeedback, feedbackModelFactory, eventBus, navigationManager, preferences, platform)
        {
        }

        public bool NegativeRouteFeedbackIsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public bool BadRoute
        {
            get => _badRoute;
            set => SetProperty(ref _badRoute, value);
        }

        public bool BadDestination
        {
            get => _badDestination;
            set => SetProperty(ref _badDestination, value);
        }

        public string RouteFeedbackMessage
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        /// <summary>The reasons ticked come first in the comment, then what the driver wrote.</summary>
        protected override RouteFeedbackData Feedback()
        {
            // Reasons are joined with ", " and the message follows after ": ". Both ticked with
            // the message "late" gives "bad route, bad destination: late". Nothing ticked with a
            // blank message gives an empty comment.
            var reasons = string.Join(", ", new[] { BadRoute ? "bad route" : null, BadDestination ? "bad destination" : null }
                .Where(r => r != null));
            var comment = string.Join(": ", new[] { reasons, RouteFeedbackMessage }.Where(s => !string.IsNullOrWhiteSpace(s)));
            return new RouteFeedbackData { JobId = JobId, IsPositive = false, Comment = comment };
        }

        /// <summary>
        /// With neither reason ticked, the subtype falls back to NegativeFeedback.
        /// </summary>
        protected override FeedbackSubtype Subtype => BadRoute && BadDestination ? FeedbackSubtype.BadRouteAndIncorrectDestination
            : BadRoute ? FeedbackSubtype.BadRoute : BadDestination ? FeedbackSubtype.IncorrectDestination : FeedbackSubtype.NegativeFeedback;
    }
}
