// Part of the console stand-in for the phone (see Program.cs): starts the app the way the phone
// does (platform services, then App) and carries out the driver's typed commands.
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Zennetia.GeoBase;
using Zennetia.Navigation;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.Views;

namespace Zennetia.NavigationHost
{
    public class Host
    {
        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(150);

        public MainThread MainThread { get; } = new MainThread();

        public ConsolePlatform Platform { get; private set; }

        public App App { get; private set; }

        /// <summary>The phone's speech and sounds: what the app said and played.</summary>
        public HostSpeech Speech { get; } = new HostSpeech();

        string _storage;

        /// <summary>Starts the app on the calling thread, which becomes its UI thread.</summary>
        public static Host Start(string storageFolder, LatLon location)
        {
            var host = new Host();
            host.MainThread.Attach();
            Device.PlatformServices = new HostPlatformServices(host.MainThread);
            ExpressionSearch.Default = new HostExpressionSearch();
            DependencyService.Register<ISystemResourcesProvider, HostResourcesProvider>();
            host.Platform = new ConsolePlatform(storageFolder, location);
            host._storage = storageFolder;
            TinyIoC.TinyIoCContainer.Current.Register<Zennetia.Navigation.Announcer.INavAnnouncer>(host.Speech);
            TinyIoC.TinyIoCContainer.Current.Register<Zennetia.Navigation.Media.IAudio>(host.Speech);
            Acr.UserDialogs.UserDialogs.Shown += (title, message, buttons) => host.Dialog = (title, message, buttons);
            Android.App.Application.Context = new HostContext(host.Platform, host.MainThread);
            Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.P;
            host.App = new App(host.Platform, new MainThreadInvoker(), host.Platform, host.Platform);
            // The migration runs in the background; the page after it comes through the UI thread.
            var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(30);
            do host.MainThread.RunUntilIdle(Quiet);
            while (host.App.MainPage is MigrationPage && DateTime.UtcNow < deadline);
            HostMapRenderer.Attach(host.VisiblePage, storageFolder);
            return host;
        }

        /// <summary>An integrated app ("TYPE:PACKAGE") brings navigation up, as its intent would.</summary>
        public void StartedBy(string typeAndPackage)
        {
            var parts = typeAndPackage.Split(':');
            var type = (Zennetia.Navigation.AppRequests.IntegrateAppType)Enum.Parse(typeof(Zennetia.Navigation.AppRequests.IntegrateAppType), parts[0]);
            MainThread.Invoke(() => TinyIoC.TinyIoCContainer.Current.Resolve<Zennetia.Navigation.AppRequests.AppRequestManager>().OnLaunchedBy(type, parts[1]));
            MainThread.RunUntilIdle(Quiet);
        }

        public Page VisiblePage => ScreenPrinter.VisiblePage(App);

        /// <summary>The open dialog (Acr.UserDialogs): title, message, buttons; null when none.</summary>
        public (string Title, string Message, string[] Buttons)? Dialog { get; private set; }

        public string Screen() => ScreenPrinter.Print(VisiblePage) +
            (Dialog is var (title, message, buttons) ? $"-- {title} --\n{message}\n{string.Join(" ", buttons.Select(b => $"[{b}]"))}\n" : "");

        /// <summary>
        /// Carries out one command: "tap TEXT", "type FIELD=VALUE", "menu", "back". Returns what
        /// went wrong, or null.
        /// </summary>
        public string Execute(string command)
        {
            string error = null;
            Appear();
            command = command.Trim();
            var verb = command.Split(' ')[0].ToLowerInvariant();
            var argument = command.Length > verb.Length ? command.Substring(verb.Length).Trim() : string.Empty;
            switch (verb)
            {
                case "tap": error = Tap(argument); break;
                case "type": error = Type(argument); break;
                case "menu":
                    if (App.MainPage is FlyoutPage flyout) flyout.IsPresented = true;
                    else error = "no menu on this page";
                    break;
                case "back": App.NavigateBack(); break;
                default: error = "commands: tap TEXT | type FIELD=VALUE | menu | back | quit"; break;
            }
            MainThread.RunUntilIdle(Quiet);
            Appear();
            HostMapRenderer.Attach(VisiblePage, _storage);
            return error;
        }

        /// <summary>Runs the app's queued work while the driver types nothing.</summary>
        public void Idle()
        {
            MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(1));
            Appear();
            HostMapRenderer.Attach(VisiblePage, _storage);
        }

        Page _appeared;

        /// <summary>As on the phone, the page that comes on screen appears and the one it replaces disappears.</summary>
        void Appear()
        {
            var page = VisiblePage;
            if (page == _appeared) return;
            // A modal page (the region choice over the login) leaves the page under it as it is.
            if (!App.MainPage.Navigation.ModalStack.Contains(page)) (_appeared as IPageController)?.SendDisappearing();
            _appeared = page;
            (page as IPageController)?.SendAppearing();
            MainThread.RunUntilIdle(Quiet);
        }

        string Tap(string text)
        {
            if (Dialog is var (_, _, buttons))
            {
                var index = Array.FindIndex(buttons, b => Same(b, text));
                if (index < 0) return $"the dialog offers {string.Join(", ", buttons)}";
                Dialog = null;
                ((Acr.UserDialogs.UserDialogs)Acr.UserDialogs.UserDialogs.Instance).Answer(index == 0);
                return null;
            }
            foreach (var view in ScreenPrinter.Views(VisiblePage))
            {
                if (view is Button button && (Same(button.Text, text) || text == "<" && button.Text == BadgeButton.BackArrow.Text))
                {
                    if (!button.IsEnabled) return $"'{text}' is disabled";
                    ((IButtonController)button).SendClicked();
                    return null;
                }
                if (view is MenuButton menuButton && Same(menuButton.Text, text))
                {
                    foreach (var tap in menuButton.GestureRecognizers.OfType<TapGestureRecognizer>())
                        tap.Command?.Execute(tap.CommandParameter);
                    return null;
                }
            }
            foreach (var list in ScreenPrinter.Views(VisiblePage).OfType<ListView>())
            {
                var rows = ScreenPrinter.Rows(list).ToList();
                var index = rows.FindIndex(row => ScreenPrinter.RowTexts(row).Append(ScreenPrinter.RowText(row)).Any(t => Same(t, text)));
                if (index < 0) continue;
                list.NotifyRowTapped(index, rows[index]);
                return null;
            }
            var label = ScreenPrinter.Views(VisiblePage).OfType<Label>().FirstOrDefault(l => Same(l.Text, text));
            return label == null ? $"no button '{text}'" : TapRow(label, text);
        }

        /// <summary>
        /// A tapped text: the switch beside it toggles, or the row around it takes the tap.
        /// </summary>
        string TapRow(Label label, string text)
        {
            for (var parent = label.Parent as View; parent != null; parent = parent.Parent as View)
            {
                if (!parent.IsEnabled) return $"'{text}' is disabled";
                var toggle = (parent as Layout<View>)?.Children.OfType<Switch>().FirstOrDefault();
                if (toggle != null)
                {
                    if (!toggle.IsEnabled) return $"'{text}' is disabled";
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                }
                var taps = parent.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0)
                {
                    foreach (var tap in taps) tap.SendTapped(parent);
                    return null;
                }
            }
            return $"no button '{text}'";
        }

        string Type(string argument)
        {
            var split = argument.IndexOf('=');
            if (split < 0) return "type FIELD=VALUE";
            var field = argument.Substring(0, split).Trim();
            var value = argument.Substring(split + 1);
            var entry = ScreenPrinter.Views(VisiblePage).OfType<Entry>().FirstOrDefault(e => Same(e.Placeholder, field) || Same(e.AutomationId, field));
            if (entry == null) return $"no field '{field}'";
            if (!entry.IsEnabled) return $"'{field}' is disabled";
            entry.Text = value;
            return null;
        }

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
