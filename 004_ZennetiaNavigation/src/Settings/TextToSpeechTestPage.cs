/*
 * Builds a settings panel for trying out spoken output: a prompt label, a multi-line text editor
 * and a Speak button, stacked vertically. The constructor resolves the announcer from the TinyIoC
 * container. Init then creates the editor and the button and stores them in fields, so the
 * button's command can later read the editor's current text. Pressing Speak passes that text to
 * the announcer's Say method.
 */
using Zennetia.Navigation.Announcer;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Markup;
using Command = Xamarin.Forms.Command;

namespace Zennetia.Navigation.Settings
{
    public class TextToSpeechTestPage : SettingsPanel
    {
        private IPreferenceService _preferenceService;
        private INavAnnouncer _navAnnouncer;

        private Editor _messageEditor;
        private Button _speakNowButton;
        public TextToSpeechTestPage(SettingsViewModel settings, IPreferenceService preferenceService)
            : base(settings)
        {
            this._preferenceService = preferenceService;
            // The announcer comes from the global container while the page is being built, so an
            // INavAnnouncer must already be registered there when this page is created.
            this._navAnnouncer = TinyIoC.TinyIoCContainer.Current.Resolve<INavAnnouncer>();
            var contentStack = new StackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    Init(),
                }
            };

            Content = contentStack;
        }

        private Label CreateTestLabel()
        {
            return new Label
            {
                Text = "This is for testing Text-To-Speech, enter you text message" +
                        " and then press the \"Speak\" button.",
            };
        }

        private Editor CreateMessageEditor()
        {
            return new Editor()
            {
                AutoSize = EditorAutoSizeOption.TextChanges,
                Placeholder = "Enter your text message here",
                BackgroundColor = Xamarin.Forms.Color.LightGray,
                HeightRequest = 200
            };
        }

        private Button CreateSpeakNowButton()
        {
            return new Button
            {
                Text = "Speak",
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = 3,
                FontSize = Helpers.UISizeManager.GetFontSize(Helpers.UISizeManager.FontSizeIds.ContentRow),
                TextColor = Colors.ColorPalette.CurrentPalette.TextButtonForeground,
                Command = new Command(() =>
                {
                    // The editor is read when the button is pressed, not when the command is
                    // built, so whatever has been typed so far is spoken. This relies on Init
                    // having already assigned _messageEditor.
                    SpeakTheMessage(_messageEditor.Text);
                })
            };
        }

        private void SpeakTheMessage(string message)
        {
            _navAnnouncer.Say(message);
        }

        private View CreateButtonView(Button button)
        {
            return button;
        }

        private StackLayout Init()
        {
            // Both controls are kept in fields because the Speak command's lambda reaches the
            // editor only through _messageEditor.
            _messageEditor = CreateMessageEditor();
            _speakNowButton = CreateSpeakNowButton();

            var contentStack = new StackLayout()
            {
                Children =
                {
                    CreateTestLabel(),
                    _messageEditor,
                    CreateButtonView(_speakNowButton),
                }
            };

            return contentStack;
        }
    }
}
