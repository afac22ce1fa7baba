using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// A settings row for a number: its title, a numeric field bound to the setting through the
    /// value binding's converter, and the unit shown after it. The field is named after the title.
    /// </summary>
    internal class NumericEditEntry : ContentView
    {
        protected readonly Label _title;
        protected readonly StackLayout _fields;

        public TextEntry Entry { get; }

        /// <summary>
        /// Subclasses may add views to _fields after this runs. They must then call UpdateColor
        /// again, because it binds only the children present at the call.
        /// </summary>
        protected NumericEditEntry(string titleKey, Binding valueBinding, Binding unitBinding, string automationId)
        {
            _title = new Label { FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow) };
            _title.BindText(titleKey);
            Entry = NewField(titleKey, valueBinding, automationId);
            _fields = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { Entry, NewUnit(unitBinding) } };
            Content = new StackLayout { Spacing = 0, Children = { _title, _fields } };
            // Colours follow IsEnabled, so disabling the row dims the title, the fields and the
            // units together.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IsEnabled)) UpdateColor();
            };
            // Sets the colours for the starting IsEnabled, since the handler above runs only on a
            // change.
            UpdateColor();
        }

        public static NumericEditEntry Create(string titleKey, Binding valueBinding, Binding unitBinding, string automationId)
        {
            return new NumericEditEntry(titleKey, valueBinding, unitBinding, automationId);
        }

        /// <param name="nameKey">Translation key the field is named after (its placeholder), or null.</param>
        protected TextEntry NewField(string nameKey, Binding valueBinding, string automationId)
        {
            var entry = new TextEntry
            {
                Keyboard = Keyboard.Numeric,
                HasBorder = true,
                AutomationId = automationId,
                WidthRequest = UISizeManager.ScaledX(90),
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
            };
            // The placeholder is bound to Locale so it follows a change of language. FallbackValue
            // is the translation at creation, used when the binding yields no value.
            if (nameKey != null)
                entry.SetBinding(Xamarin.Forms.Entry.PlaceholderProperty, new Binding(nameof(ViewModels.BaseViewModel.Locale), BindingMode.OneWay, new TextTranslator(nameKey))
                {
                    FallbackValue = Zennetia.Navigation.Platform.Translate(nameKey)
                });
            entry.SetBinding(Xamarin.Forms.Entry.TextProperty, valueBinding);
            // Each field follows the row's IsEnabled, so disabling the row also disables the
            // fields added by subclasses.
            entry.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));
            return entry;
        }

        protected Label NewUnit(Binding unitBinding)
        {
            var unit = new Label { VerticalOptions = LayoutOptions.Center, FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow) };
            unit.SetBinding(Label.TextProperty, unitBinding);
            return unit;
        }

        public void UpdateColor()
        {
            var color = IsEnabled ? "CurrentPalette.DarkText" : "CurrentPalette.DisabledText";
            _title.SetBinding(Label.TextColorProperty, color);
            foreach (var view in _fields.Children)
                view.SetBinding(view is Xamarin.Forms.Entry ? Xamarin.Forms.Entry.TextColorProperty : Label.TextColorProperty, color);
        }
    }

    /// <summary>A dimension edited as whole feet and remaining inches, each in its own field.</summary>
    internal class TwoPartNumericEditEntry : NumericEditEntry
    {
        TwoPartNumericEditEntry(string titleKey, Binding firstBinding, Binding firstUnitBinding, Binding secondBinding,
            Binding secondUnitBinding, string automationId, string secondAutomationId)
            : base(titleKey, firstBinding, firstUnitBinding, automationId)
        {
            // The inches field has no name of its own: it is found by its automation id.
            _fields.Children.Add(NewField(null, secondBinding, secondAutomationId));
            // The base constructor coloured the row before these two views existed, so the colours
            // are applied again to include them.
            _fields.Children.Add(NewUnit(secondUnitBinding));
            UpdateColor();
        }

        /// <summary>
        /// Returns the base type, so callers handle one-part and two-part rows alike.
        /// </summary>
        public static NumericEditEntry Create(string titleKey, Binding firstBinding, Binding firstUnitBinding, Binding secondBinding,
            Binding secondUnitBinding, string automationId, string secondAutomationId)
        {
            return new TwoPartNumericEditEntry(titleKey, firstBinding, firstUnitBinding, secondBinding, secondUnitBinding,
                automationId, secondAutomationId);
        }
    }
}
