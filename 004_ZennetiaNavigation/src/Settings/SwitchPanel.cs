using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// A settings row: a label and a switch bound two-way to a boolean property of the view
    /// model, so toggling it writes the setting. While the row is disabled the switch can't be
    /// toggled and the label is dimmed.
    /// </summary>
    public class SwitchPanel : ContentView
    {
        readonly Label _label;
        readonly bool _translateLabel;
        string _labelText;

        public Switch Toggle { get; }

        /// <summary>The label's text: a translation key unless the panel was told not to translate.</summary>
        public string LabelText
        {
            get => _labelText;
            set
            {
                _labelText = value;
                if (_translateLabel) _label.BindText(value ?? string.Empty);
                else _label.Text = value;
            }
        }

        /// <param name="propertyName">The view model's boolean property; empty: the switch is bound by its user.</param>
        /// <param name="wrapLabel">The label wraps over several lines instead of being cut.</param>
        /// <param name="translateLabel">The label is a translation key.</param>
        public SwitchPanel(BaseViewModel viewModel, string labelKey, string propertyName, string automationId = "",
            bool wrapLabel = false, bool translateLabel = true)
        {
            _translateLabel = translateLabel;
            BindingContext = viewModel;

            _label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
                LineBreakMode = wrapLabel ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation,
            };
            Toggle = new Switch { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End };
            if (!string.IsNullOrEmpty(automationId))
                Toggle.AutomationId = automationId;
            if (!string.IsNullOrEmpty(propertyName))
                Toggle.SetBinding(Switch.IsToggledProperty, new Binding(propertyName, BindingMode.TwoWay));
            Toggle.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));

            LabelText = labelKey;
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, UISizeManager.ScaledY(4)),
                Children = { _label, Toggle }
            };

            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IsEnabled)) UpdateColor();
            };
            UpdateColor();
        }

        public void UpdateColor()
        {
            _label.SetBinding(Label.TextColorProperty, IsEnabled ? "CurrentPalette.DarkText" : "CurrentPalette.DisabledText");
        }
    }
}
