using System;
using System.Linq;
using System.Threading.Tasks;
using TinyIoC;
using Zennetia.Navigation.Alerts;
using Zennetia.Navigation.AuthServices;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Feedback;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Login;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.TDE;
using Zennetia.Navigation.Ui.Event;
using Zennetia.Navigation.ViewModels.Feedback;
using Xamarin.Forms;

namespace Zennetia.Navigation
{
    /// <summary>
    /// The app's side of the back office: the comms layer, sign-in, the driver-settings sync, the
    /// fleet alerts and the feedback kept for later, and the pages that show them.
    /// </summary>
    public partial class App : ILoginStatusProvider
    {
        CommsLayer _commsLayer;
        AuthService _authService;
        AlertMonitor _alertMonitor;

        void StartBackOffice()
        {
            // Registered before the comms layer and the feedback page are made, so the feedback
            // tables have their step when the database is migrated.
            FeedbackPersistence.RegisterMigration();

            // The comms layer starts first: the NavMon client, the sign-in services and the alert
            // monitor below take its Tde and NavMon.
            _commsLayer = CommsLayer.Start(_eventBus, _preferences);
            var container = TinyIoCContainer.Current;
            container.Register<ICommsLayer>(_commsLayer);
            container.Register<IRestApiClient>(new RestApiClient());
            container.Register<NavMon.INavMonClient>(new NavMon.NavMonClient(_commsLayer.NavMon, _preferences));

            _authService = new AuthService(_eventBus, _preferences, _commsLayer.Tde,
                new FleetPlatformAuthService(_commsLayer.Tde), new UserDiscoveryService(_commsLayer.Tde));
            _authService.Start();
            new DriverSettingsFetchService(_eventBus, new FetchDriverSettingsOperation(), this, _preferences);
            new DriverSettingsSyncService(_eventBus);
            _alertMonitor = new AlertMonitor(_commsLayer.Tde, _preferences, _eventBus);
            // Registered now but started only in ResumeBackOffice, and only once a sign-in is
            // stored.
            container.Register(_alertMonitor);
            _eventBus.Register(new PageRequests(_mainThreadInvoker));

            // Builders are lambdas, so each opening makes a new page and view model.
            PageBuilders["/pages/feedback/feedback"] = () => Titled(new FeedbackPage(new FeedbackPageViewModel(_eventBus, _translator,
                _preferences, _mainThreadInvoker, FeedbackPersistence.ForApp(), () => new SendFeedbackOperation())), "/pages/feedback/feedback");
            PageBuilders["settings/menu/alerts"] = () => Titled(new AlertsPage(_mainThreadInvoker), "settings/menu/alerts");
            PageBuilders["/buttons/help"] = () => Titled(new HelpPage("/buttons/help", "help.html", _eventBus, _platform, _preferences.LocaleType), "/buttons/help");
        }

        /// <summary>The page's title is its key's translation (its navigation bar shows the same).</summary>
        static Page Titled(Page page, string key)
        {
            page.BindText(key);
            return page;
        }

        /// <summary>Once the database is ready: a stored sign-in fetches the alerts and sends the kept feedback.</summary>
        void ResumeBackOffice()
        {
            // Without a stored sign-in, no alerts are fetched and no kept feedback is sent.
            if (!IsLoggedIn) return;
            _alertMonitor.Start();
            // Sending runs off the calling thread. A failure is only logged as a warning, and
            // nothing here retries it.
            Task.Run(() =>
            {
                try
                {
                    new SendFeedbackOperation().SendKeptFeedback();
                }
                catch (Exception e)
                {
                    Logger.LogException(e, LogSeverity.Warning, "Kept feedback not sent.");
                }
            });
        }

        /// <summary>Carries out what view models ask of the page on screen: a message, closing the page.</summary>
        class PageRequests
        {
            readonly Util.IInvoker _invoker;

            public PageRequests(Util.IInvoker invoker)
            {
                _invoker = invoker;
            }

            [Handle]
            public void Show(ShowToast toast)
            {
                _invoker.Run(() =>
                {
                    // _navigation can be null, so the main page is the fallback.
                    var page = _app._navigation?.CurrentPage ?? _app.MainPage;
                    // A toast goes on the topmost modal page if there is one. With no modals,
                    // LastOrDefault gives null and the page itself is kept.
                    page = page?.Navigation.ModalStack.LastOrDefault() ?? page;
                    // A page that is not a BasePage gets no toast, and nothing reports it.
                    if (page is BasePage basePage) basePage.ShowToast(toast.ToastType, Zennetia.Navigation.Platform.Translate(toast.Message), toast.Duration);
                });
            }

            [Handle]
            public void Pop(PopPage request)
            {
                _invoker.Run(PopPage);
            }
        }
    }
}
