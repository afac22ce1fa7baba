/*
 * Shows a single enum value as a labelled toggle whose label text is the value's description.
 * Flipping the switch, whether by the user or through Selected, raises OnToggle with this instance
 * and the new state, so a parent can track several of these rows.
 */
namespace Zennetia.Navigation.Settings
{
    using System;
    using Colors;
    using Helpers;
    using Util;
    using ViewModels;
    using Xamarin.Forms;

    internal class MultiSelectable<T> : ContentView
        where T : struct, IComparable, IConvertible, IFormattable
    {
        public delegate void ToggleDelegate(MultiSelectable<T> sender, bool isSelected);

        public event ToggleDelegate OnToggle;

        private T _value;
        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                UpdateDisplay();
            }
        }

        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                // Setting IsToggled raises the switch's Toggled event when the value changes, so
                // OnToggle also fires for changes made in code.
                _switchPanel.Toggle.IsToggled = value;
                UpdateDisplay();
            }
        }

        private readonly SwitchPanel _switchPanel;

        public void SetToggleSwitchAutomationID(string automationID)
        {
            _switchPanel.Toggle.AutomationId = automationID;
        }

        public MultiSelectable(BaseViewModel viewModel, T value)
        {
            // The struct constraints also admit types such as int, so enum-ness is checked at run
            // time.
            if (!typeof(T).IsEnum) throw new ArgumentException("T must be an enumerated type.");

            // Key and binding arguments are empty; UpdateDisplay supplies the label text instead.
            _switchPanel = new SwitchPanel(viewModel, String.Empty, String.Empty, String.Empty) { VerticalOptions = LayoutOptions.Center };
            _switchPanel.Toggle.Toggled += (sender, e) => HandleToggle(e.Value);
            var padding = UISizeManager.ScaledX(30);
            // This needs _switchPanel to exist already, because the setter calls UpdateDisplay.
            Value = value;
            Content = new StackLayout
            {
                BindingContext = ColorPalette.CurrentPalette,
                Orientation = StackOrientation.Horizontal,
                Spacing = padding,
                Children = { _switchPanel }
            };
            UpdateDisplay();
        }

        private void HandleToggle(bool isSelected)
        {
            // Copying to a local means an unsubscribe between the null check and the call cannot
            // cause a null dereference.
            var onToggle = OnToggle;
            onToggle?.Invoke(this, isSelected);
        }

        void UpdateDisplay()
        {
            _switchPanel.LabelText = Value.GetDescription();
        }
    }
}
