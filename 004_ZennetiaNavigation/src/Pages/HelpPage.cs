/*
 * Shows bundled HTML help in a WebView under a transparent status bar, using the requested locale
 * if help exists for it and English otherwise. Building the page posts a HelpOpened event. A
 * failed or timed-out load is reloaded once per URL and the outcome is logged. Back first walks
 * the browser's history and pops the page only when no history is left.
 */
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Pages
{
    public class HelpPage : BasePage
    {
        private WebView _browser;
        private readonly IEventBus _eventBus;
        private readonly IPlatform _platform;
        /// <summary>
        /// Holds the URL that has already been reloaded once. It is empty when no retry is pending.
        /// </summary>
        private string _urlPageIsLoading = string.Empty;

        public HelpPage(string title, string htmlFilename, IEventBus eventBus, IPlatform platform, LocaleType localeType) : base(title, true)
        {
            _eventBus = eventBus;
            _platform = platform;

            var locale = localeType;
            // Only en_US, de_DE and fr_FR keep their value; any other locale falls back to en_US.
            switch (localeType)
            {
                case LocaleType.en_US:
                case LocaleType.de_DE:
                case LocaleType.fr_FR:
                    break;
                default:
                    locale = LocaleType.en_US;
                    break;
            }

            string helpLocation;

            helpLocation = "/android_asset" + "/help" + "/" + LocaleConvertor.LocaleTypeToLocale(locale);

            _browser = new WebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = "file://" + helpLocation + "/" + htmlFilename,
            };
            _browser.Navigated += OnNavigated;

            SetContent(_browser);

            _eventBus.Post(new HelpOpened());

            var baseViewModel = new BaseViewModel();

            // Gives OnLocaleChanged in the base page a BaseViewModel to update.
            BindingContext = baseViewModel;
        }

        public override void Dispose()
        {
            base.Dispose();
            // After this GoBack skips browser history and pops the page directly.
            _browser = null;
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            var result = e.Result;

            if (result == WebNavigationResult.Failure || result == WebNavigationResult.Timeout)
            {
                //Workaround for help page sometime fail to load in first time that cause 
                //blank page loaded, that we did not have any way to find out
                //by second loading, it will load properly
                if (_urlPageIsLoading != e.Url)
                {
                    Logger.Log($"Failed to load page {e.Url}, error: {result}, try reload");

                    _urlPageIsLoading = e.Url;
                    _browser.Reload();

                    return;
                }
            }

            //if we tried reload so that page is load successfully
            if (!string.IsNullOrWhiteSpace(_urlPageIsLoading))
            {
                if (result == WebNavigationResult.Failure || result == WebNavigationResult.Timeout)
                {
                    Logger.Log($"Still could not load page {e.Url} after tried reload, error:{result}");
                }
                else if (result == WebNavigationResult.Success)
                {
                    Logger.Log($"Succeed to load page {e.Url} after tried reload");
                }
                _urlPageIsLoading = string.Empty;
            }
        }

        protected override NavigationBar CreateNavigationBar()
        {
            var navigationBar = new NavigationBar(Title, BadgeButton.BackArrow, delegate
            {
                GoBack();
            })
            {
                VerticalOptions = LayoutOptions.Start,
                BackButton = { AutomationId = "Help.ButtonBack" }
            };
            navigationBar.Title.AutomationId = "Help.Title";
            navigationBar.SetBackgroundTransparent();
            return navigationBar;
        }

        public override bool GoBack()
        {
            if (_browser != null)
            {
                if (_browser.CanGoBack)
                {
                    _browser.GoBack();
                }
                else
                {
                    // Detached before popping, so a load finishing after the page closes does not
                    // reach this handler.
                    _browser.Navigated -= OnNavigated;
                    App.PopPage();
                }
            }
            else
            {
                App.PopPage();
            }

            // Always true, because this page handles back itself in every case.
            return true;
        }
    }
}
