using System;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// The content of one settings section, shown on a SectionPage. Its views bind to the
    /// settings view model, whose properties read and write the preferences.
    /// </summary>
    public class SettingsPanel : ContentView
    {
        protected readonly SettingsViewModel _settings;

        /// <summary>Raised by OnClose, when the driver leaves the section.</summary>
        public event Action OnCloseAction;

        public SettingsPanel(SettingsViewModel settings)
        {
            _settings = settings;
            BindingContext = settings;
        }

        /// <summary>The section page is being left.</summary>
        public virtual void OnClose()
        {
            OnCloseAction?.Invoke();
        }

        /// <summary>
        /// The palette changed. The panel's views bind their colours to CurrentPalette, so only
        /// views that set colours by hand need to act here.
        /// </summary>
        public virtual void UpdateColors()
        {
        }

        /// <summary>A label showing the key's translation in the palette's text colour.</summary>
        protected LabelEx BuildLabel(string key, Style style = null)
        {
            var label = new LabelEx { VerticalOptions = LayoutOptions.Center };
            if (style != null)
                label.Style = style;
            else
                label.FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow);
            label.BindText(key);
            label.SetBinding(Label.TextColorProperty, "CurrentPalette.DarkText");
            return label;
        }

        /// <summary>A text field bound two-way to the view model property the path names.</summary>
        protected TextEntry BuildInputBox(string path, Keyboard keyboard, string automationId = "")
        {
            return BuildInputBox(new Binding(path, BindingMode.TwoWay), keyboard, automationId);
        }

        protected TextEntry BuildInputBox(Binding binding, Keyboard keyboard, string automationId = "")
        {
            var entry = new TextEntry
            {
                Keyboard = keyboard,
                HasBorder = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
            };
            if (!string.IsNullOrEmpty(automationId))
                entry.AutomationId = automationId;
            entry.SetBinding(Entry.TextProperty, binding);
            entry.SetBinding(Entry.TextColorProperty, "CurrentPalette.DarkText");
            return entry;
        }

        /// <summary>The developer panels' text field: the same field as BuildInputBox.</summary>
        protected TextEntry BuildCustomInputBox(string path, Keyboard keyboard, string automationId = "")
        {
            return BuildInputBox(path, keyboard, automationId);
        }

        protected TextEntry BuildCustomInputBox(Binding binding, Keyboard keyboard, string automationId = "")
        {
            return BuildInputBox(binding, keyboard, automationId);
        }
    }
}
