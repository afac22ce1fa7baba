using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    /// <summary>A column of badge buttons on one rounded background, as the map's zoom and tilt controls.</summary>
    public class ButtonStack : Grid
    {
        readonly SuperBoxView _background = new SuperBoxView { BorderRadius = 8, HasShadow = true, InputTransparent = true };
        readonly StackLayout _column = new StackLayout { Spacing = 0 };
        BadgeButton[] _buttons = new BadgeButton[0];
        Color _color;

        public ButtonStack()
        {
            Children.Add(_background);
            Children.Add(_column);
        }

        public BadgeButton[] Buttons
        {
            get => _buttons;
            set
            {
                _buttons = value ?? new BadgeButton[0];
                _column.Children.Clear();
                foreach (var button in _buttons)
                {
                    button.TextColor = _color;
                    _column.Children.Add(button);
                }
            }
        }

        /// <summary>The background, drawn by the box behind the buttons.</summary>
        public new Color BackgroundColor
        {
            get => _background.Color;
            set => _background.Color = value;
        }

        /// <summary>The buttons' glyph colour.</summary>
        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                foreach (var button in _buttons) button.TextColor = value;
            }
        }
    }
}
