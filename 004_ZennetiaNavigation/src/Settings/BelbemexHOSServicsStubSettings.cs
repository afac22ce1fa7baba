using TinyIoC;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.TestStub;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// Developer panel for the HOS service stub registered with the app (IHosServiceStub): how
    /// often it sends, the message it sends, and starting or stopping it.
    /// </summary>
    internal class BelbemexHOSServicsStubSettings : SettingsPanel
    {
        readonly IHosServiceStub _stub;
        readonly IInvoker _mainThreadInvoker;
        readonly Button _startStop;

        public BelbemexHOSServicsStubSettings(IEventBus eventBus, IInvoker mainThreadInvoker, SettingsViewModel settings)
            : base(settings)
        {
            _mainThreadInvoker = mainThreadInvoker;
            // Without a registered stub the panel shows only a note; _startStop stays null and no
            // handlers are wired.
            if (!TinyIoCContainer.Current.TryResolve(out _stub))
            {
                Content = BuildLabel("No HOS service stub in this app.");
                return;
            }

            var interval = new Entry { Keyboard = Keyboard.Numeric, AutomationId = "Settings.BelbemexHOSSettings.Interval", Text = _stub.Interval.ToString() };
            interval.TextChanged += (sender, e) =>
            {
                // Text that isn't a whole number leaves the stub's interval as it was.
                if (int.TryParse(e.NewTextValue, out var seconds)) _stub.Interval = seconds;
            };
            var message = new Entry { AutomationId = "Settings.BelbemexHOSSettings.Message", Text = _stub.MessageKey };
            // Every keystroke updates the stub's message key.
            message.TextChanged += (sender, e) => _stub.MessageKey = e.NewTextValue;
            _startStop = new Button { FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow) };
            _startStop.Clicked += (sender, e) =>
            {
                if (_stub.IsRunning) _stub.Stop();
                else _stub.Start();
                // The button text follows IsRunning as it is after Start or Stop, set through the
                // main-thread invoker.
                _mainThreadInvoker.Run(ShowState);
            };
            // Sets the first text, so the button matches a stub that is already running.
            ShowState();

            Content = new StackLayout
            {
                Children = { BuildLabel("Interval"), interval, BuildLabel("Message"), message, _startStop }
            };
        }

        void ShowState()
        {
            _startStop.Text = _stub.IsRunning ? "Stop" : "Start";
        }
    }
}
