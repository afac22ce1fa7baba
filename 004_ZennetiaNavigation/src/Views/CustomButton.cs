using System;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    /// <summary>
    /// A toggle button with an icon above its text; each tap flips IsSet and reports the new
    /// state.
    /// </summary>
    public class CustomButton : ContentView
    {
        readonly Action<bool> _onToggled;
        readonly Label _label;
        bool _isSet;

        public CustomButton(string text, string imageName, Action<bool> onToggled, string automationId, bool isToggled)
        {
            _onToggled = onToggled;
            _isSet = isToggled;
            AutomationId = automationId;
            _label = new Label { Text = text, HorizontalTextAlignment = TextAlignment.Center };
            Content = new StackLayout { Children = { new Image { Source = ImageSource.FromFile(imageName + ".png") }, _label } };
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    IsSet = !IsSet;
                    _onToggled?.Invoke(IsSet);
                })
            });
            UpdateState();
        }

        /// <summary>Setting it changes the look only; it reports nothing.</summary>
        public bool IsSet
        {
            get => _isSet;
            set
            {
                _isSet = value;
                UpdateState();
            }
        }

        void UpdateState() => _label.FontAttributes = _isSet ? FontAttributes.Bold : FontAttributes.None;
    }
}
