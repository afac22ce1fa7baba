/*
 * Builds a fixed-height navigation bar on a RelativeLayout: a back button with an optional label
 * on the left, a centered title, action buttons on the right and a hidden gray overlay. Every
 * constructor funnels into BuildLayout, which creates the children, positions them with
 * constraints evaluated against the bar's width, then applies the current palette. UpdateColors
 * picks the bar and foreground colors for the active mode and hands them to UpdateColor, which
 * paints the children. SetBackgroundTransparent switches mode and reapplies colors; a change to
 * UseColorsForSearchViews shows only on the next UpdateColors call.
 */
using System;
using System.Collections.Generic;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class NavigationBar : RelativeLayout
    {
        /// <summary>
        /// Set only by SetBackgroundTransparent and never cleared here; while true, UpdateColors
        /// makes the bar transparent and UpdateColor paints the title black.
        /// </summary>
        bool _isBackgroundColorTransparent;
        Color _foregroundColor;
        Color _backgroundColor;
        Color _disabledButtonColor;
        
        Label _titleLabel;
        Label _backLabel;
        BadgeButton _backButton;

        List<BadgeButton> _buttons;

        BoxView _overlay;

        /// <summary>
        /// Height truncates this value to an int, and BuildLayout uses that for HeightRequest, so
        /// the bar is exactly one content row tall.
        /// </summary>
        public static double ContentHeight => UISizeManager.GetElementSize(UISizeManager.ElementIds.NavigationBarContentHeight, true);
        public Label Title => _titleLabel;
        public List<BadgeButton> Buttons => _buttons;

        public int Height => (int)ContentHeight;

        public BadgeButton BackButton => _backButton;

        /// <summary>
        /// Forwards with an empty back label.
        /// </summary>
        public NavigationBar(string title, BadgeButton.BadgeButtonGlyph leftIcon, Action leftAction, params Tuple<BadgeButton.BadgeButtonGlyph, double, Action>[] actions): this(title, leftIcon, string.Empty, leftAction, actions)
        {
        }

        /// <summary>
        /// No glyph, an empty label, a no-op back action and an empty params array, so no
        /// right-hand buttons are created.
        /// </summary>
        public NavigationBar(string title): this(title, BadgeButton.None, string.Empty, ()=>{})
        {
        }

        public NavigationBar(string title, BadgeButton.BadgeButtonGlyph leftIcon, string label, Action leftAction, params Tuple<BadgeButton.BadgeButtonGlyph, double, Action>[] actions)
        {
            BuildLayout(title, leftIcon, label, leftAction, actions);
        }

        void BuildLayout(string title, BadgeButton.BadgeButtonGlyph leftIcon, string label, Action leftAction, params Tuple<BadgeButton.BadgeButtonGlyph, double, Action>[] actions)
        {
            var padding = UISizeManager.ScaledX(10);
            var buttonWidth = UISizeManager.ScaledX(32);

            HeightRequest = Height;

            Padding = 0;
            _backButton = new BadgeButton(leftIcon, null, Color.Transparent, double.MaxValue, UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Heading, true))
            {
                Command = new Command(leftAction),
                StyleId = "Menu",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            _backLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow, true),
                InputTransparent = true
            };

            UIHelper.BindText(_backLabel, label);

            var back = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Children = { _backButton, _backLabel }
            };

            _titleLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Title, true),
                InputTransparent = true
            };

            UIHelper.BindText(_titleLabel, title);


            _buttons = new List<BadgeButton>();

            if (actions != null)
            {
                for (var i = 0; i < actions.Length; i++)
                {
                    // Each tuple gives the glyph, a double passed in the same argument slot where
                    // the back button gets its heading font size, and the action wrapped in a
                    // Command.
                    _buttons.Add(new BadgeButton(actions[i].Item1, Color.White, null, double.MaxValue, actions[i].Item2)
                    {
                        Command = new Command(actions[i].Item3)
                    });
                }
            }

            // Width is left unconstrained (null), so the back group sizes to its content; it
            // starts one padding in from the left and spans the full content height.
            Children.Add(back, () => padding, () => 0d, null, () => ContentHeight);

            // The title is inset by 2.5 paddings on each side; with padding 10 and Width 320 it
            // gets x 25 and width 270.
            Children.Add(_titleLabel, () => new Rectangle(padding * 2.5, 0d, Width - padding * 5, ContentHeight));

            for (var i = 0; i < _buttons.Count; i++)
            {
                // Copies the loop variable so each position lambda captures its own index rather
                // than the shared counter.
                var thisButtonIndex = i;
                // Buttons fill slots of buttonWidth plus padding counted from the right edge: with
                // 2 actions, buttonWidth 32, padding 10 and Width 320, index 0 sits at 236 and
                // index 1 at 278, so the last action is nearest the edge.
                Children.Add(_buttons[thisButtonIndex], () => Width - (actions.Length - thisButtonIndex) * (buttonWidth + padding), () => 0d, null, () => ContentHeight);
            }

            // Added after all other children so it is drawn over them; Enable and Disable only
            // toggle its visibility.
            _overlay = new BoxView
            {
                BackgroundColor = ColorPalette.CurrentPalette.Gray,
                Opacity = 0.5,
                IsVisible = false
            };

            Children.Add(_overlay, Constraint.Constant(0), Constraint.Constant(0),
                         Constraint.RelativeToParent(parent => parent.Width),
                         Constraint.RelativeToParent(parent => parent.Height));

            // Must run after the labels and buttons exist, because UpdateColor writes to each of
            // them.
            UpdateColors(ColorPalette.CurrentPalette);
        }

        public void Enable()
        {
            _overlay.IsVisible = false;
        }

        public void Disable()
        {
            _overlay.IsVisible = true;
        }

        public int ButtonCount => _buttons.Count;

        public bool TryGetButton(int index, out BadgeButton button)
        {
            button = null;

            // Negative or out-of-range indexes return false with button left null.
            if (index >= 0 && index < _buttons.Count)
            {
                button = _buttons[index];

                return true;
            }

            return false;
        }

        /// <summary>
        /// These setters only store the value; nothing changes on screen until UpdateColor runs.
        /// </summary>
        public Color BarColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; }
        }

        public Color ForegroundColor
        {
            get { return _foregroundColor; }
            set { _foregroundColor = value; }
        }

        public Color DisabledButtonColor
        {
            get { return _disabledButtonColor; }
            set { _disabledButtonColor = value; }
        }      

        void UpdateColor()
        { 
            BackgroundColor = BarColor;

            // In transparent mode the title stays black while the back button, back label and
            // action buttons use the SkyBlue foreground.
            _titleLabel.TextColor = _isBackgroundColorTransparent ? Color.Black : ForegroundColor;
            _backButton.TextColor = ForegroundColor;
            _backLabel.TextColor = ForegroundColor;

            foreach (var button in _buttons)
            {
                button.TextColor = ForegroundColor;
                button.DisabledTextColor = DisabledButtonColor;
            }
        }

        /// <summary>
        /// Read only by UpdateColors, and ignored while the background is transparent.
        /// </summary>
        public bool UseColorsForSearchViews { get; set; }

        public void SetBackgroundTransparent()
        {
            _isBackgroundColorTransparent = true;

            BuildUnderLine();

            UpdateColors(ColorPalette.CurrentPalette);
        }

        void BuildUnderLine()
        {
            if (_isBackgroundColorTransparent)
            { 
                // Adds a horizontal rule at y = ContentHeight across the full parent width, along
                // the bar's bottom edge, to mark the bar's boundary once its background is gone.
                Children.Add(new Rule(Rule.RuleOrientation.Horizontal, 0.5), Constraint.Constant(0), Constraint.Constant(ContentHeight), Constraint.RelativeToParent(parent => parent.Width));
            }
        }

        public void UpdateColors(IColorScheme palette)
        {
            // Transparent mode wins over the search-view colors; the disabled button color comes
            // from the palette in every mode.
            if (_isBackgroundColorTransparent)
            {
                BarColor = Color.Transparent;
                ForegroundColor = palette.SkyBlue;
            }
            else if (!UseColorsForSearchViews)
            {
                BarColor = palette.NavigationBarBackground;
                ForegroundColor = palette.NavigationBarForeground;
            }
            else
            {
                BarColor = palette.LightBackground;
                ForegroundColor = palette.DarkText;
            }

            DisabledButtonColor = palette.NavigationBarDisabled;

            UpdateColor();
        }
    }
}
