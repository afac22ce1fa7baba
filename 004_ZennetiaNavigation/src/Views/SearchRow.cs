/*
 * Builds a search bar from a grid holding a magnifier glyph, a text entry and a cross button, with
 * an underline below it. All of this sits over a background box that fills the row. The entry's
 * text binds to SearchTerm, and the underline's colour binds to CurrentPalette.DarkText on the
 * BindingContext. Gaining focus brightens the underline, shows the cross and runs onFocus. Losing
 * focus dims the underline and runs onLoseFocus, and pressing Done runs onDone. Pressing the cross
 * clears and unfocuses the entry, then runs the Reset delegate.
 */
using System;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    internal class SearchRow : ContentView
    {
        /// <summary>
        /// Starts as a no-op so that CrossComand can call it before any handler is assigned.
        /// </summary>
        public Action Reset = () => { };
        private readonly TextEntry _search;
        private readonly BadgeButton _cross;
        private Label _magnifyGlass;
        private readonly SuperBoxView _background;

        public BadgeButton Cross => _cross;
        public TextEntry Search => _search;

        Color _lightColor;

        Color _darkColor;

        Color _backgroundColor;

        /// <summary>
        /// Hides the inherited property, so setting it recolours only the background box and not
        /// the view's own background.
        /// </summary>
        public new Color BackgroundColor
		{get => _backgroundColor; set{
				_backgroundColor = value;
				_background.Color = BackgroundColor;
			} 
        }

        /// <summary>
        /// Only stores the value; nothing shown here reads it back.
        /// </summary>
        public Color LightColor
		{
			get => _lightColor;set
			{
				_lightColor = value;
			} 
        }

        /// <summary>
        /// Pushes the colour to the cross, the magnifier and the entry text together.
        /// </summary>
        public Color DarkColor
		{
			get => _darkColor;set
			{
				_darkColor = value;
				_cross.TextColor = _darkColor;
                _magnifyGlass.TextColor = _darkColor;
                _search.TextColor = _darkColor;
			} 
        }

        public SearchRow(Action onElipsis, Action onFocus, Action onLoseFocus, Action onDone)
        {
            // The background box is added first and spans the whole layout, so it is drawn
            // underneath the stack.
            _background = new SuperBoxView
                          {
                              BorderRadius = 0,
                              HasShadow = false,
                          };
            _search = new TextEntry
                      {
                          AutomationId = "LocationSearchView.EditSearchText",
                          Text = string.Empty,
                          Action = TextEntry.ActionButton.Done,
                          Placeholder = "followme/navigate",
                          StyleId = "search bar",
                          HorizontalOptions = LayoutOptions.FillAndExpand,
                          VerticalOptions = LayoutOptions.Center,
                          TextColor = ColorPalette.CurrentPalette.DarkText,
                          BackgroundColor = Color.Transparent,
                          AsciiOnly = true,
                          ForceNoSuggestions = true,
                      };
            var underline = new BoxView
                            {
                                AutomationId = "LocationSearchView.SearchBox.Underline",
                                BackgroundColor = Color.Transparent,
                                VerticalOptions = LayoutOptions.Center,
                                HeightRequest = 2,
                            };
            // The path resolves against the inherited BindingContext, which must therefore expose
            // CurrentPalette as well as SearchTerm.
            underline.SetBinding(BoxView.ColorProperty, "CurrentPalette.DarkText");

            // The cast truncates the size, so a size of 17.6 becomes 17.
            _search.FontSize = (int)UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Input);
            // Completed fires when the Done action key is pressed.
            _search.Completed += (sender, e) => onDone();
            _cross = new BadgeButton(BadgeButton.Cross, ColorPalette.CurrentPalette.NavigationBarForeground, null,
                                     double.MaxValue, 
                                     UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Heading)*2.2)
                     {
                         AutomationId = "LocationSearchView.SearchBox.Reset",
                         HorizontalOptions = LayoutOptions.End,
                         VerticalOptions = LayoutOptions.Center,
                         Command = new Command(()=> CrossComand()),
                         IsVisible = true,
                         HasShadow = false,
                     };

            // The magnifier is a text glyph, using the font that BadgeButton reports for that
            // character.
            _magnifyGlass = new Label
            {
                AutomationId = "LocationSearchView.SearchBox.MagnifyGlass",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Text = BadgeButton.MaglifyGlass.ToString(),
                FontFamily = BadgeButton.GetFontName(BadgeButton.MaglifyGlass),
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Heading) * 1.1,
            };

            // Entry.Text binds two-way by default, so clearing the text also writes an empty
            // SearchTerm back to the source.
            _search.SetBinding(Entry.TextProperty, "SearchTerm");

            // Showing the cross on focus matters because only this handler sets it visible after
            // construction.
            _search.Focused += (sender, e) =>
                               {
                                   underline.Opacity = 1;
                                   _cross.IsVisible = true;
                                   onFocus();
                               };
            // The underline dims to 30% opacity, and the cross is left visible.
            _search.Unfocused += (sender, e) =>
                                 {
                                     underline.Opacity = .3;
                                     onLoseFocus();
                                 };
            // Both children use a proportional rectangle of (0, 0, 1, 1), so each fills the row.
            Content = new AbsoluteLayout
                      {
                          Children =
                          {
                              {
                                  _background,
                                  new Rectangle(0, 0, 1, 1),
                                  AbsoluteLayoutFlags.SizeProportional
                              },
                              {
                                  new StackLayout
                                  {
                                      // This spacing separates the grid from the underline below
                                      // it.
                                      Spacing = UIHelper.ColumnSpacing(),
                                      Children =
                                      {
                                          new Grid
                                          {
                                              // A single row whose height matches the badge button
                                              // size.
                                              RowDefinitions =
                                              {
                                                  new RowDefinition
                                                  {
                                                      Height = new GridLength(BadgeButton.DefaultSize,
                                                                                GridUnitType.Absolute),
                                                  },
                                              },
                                              ColumnDefinitions =
                                              {
                                                  new ColumnDefinition
                                                  {
                                                      // The magnifier takes its own width, the entry the star
                                                      // column, and the fixed-width spacer column keeps them
                                                      // apart.
                                                      Width = new GridLength(1, GridUnitType.Auto), 
                                                  },
                                                  new ColumnDefinition
                                                  {
                                                      Width = new GridLength(UIHelper.ColumnSpacing(), GridUnitType.Absolute), 
                                                  },
                                                  new ColumnDefinition
                                                  {
                                                      Width = new GridLength(1, GridUnitType.Star), 
                                                  },
                                                  new ColumnDefinition
                                                  {
                                                      Width = new GridLength(BadgeButton.DefaultSize,
                                                                             GridUnitType.Absolute),
                                                  },
                                              },
                                              Children =
                                              {
                                                  {_magnifyGlass, 0, 0},
                                                  {_search, 2, 0},
                                                  {_cross, 3, 0},
                                              },
                                              Padding = new Thickness(0),
                                          },
                                          underline
                                      }
                                  },
                                  new Rectangle(0, 0, 1, 1),
                                  AbsoluteLayoutFlags.SizeProportional
                              },
                          },
                      };
        }

        /// <summary>
        /// The text is cleared before Reset runs, so the handler already sees an empty SearchTerm.
        /// </summary>
        public void CrossComand()
        {
            DisableSearchText();
            Reset();
        }

        public void AnimateBackgroundTo(Color color)
        {
            // The animation starts from the colour the background box shows, which each step sets.
            var startColor = _background.Color;
            var endColor = color;
            // Each frame maps the animation's progress t, from 0 to 1, to a blend of startColor
            // and endColor. At t = .5 the box shows the midpoint colour.
            _background.Animate("color", t => _background.Color = ThemeHelper.Interpolate(startColor, endColor, t));
        }

        public void EnableSearchText()
        {
            // The entry is enabled before focus is requested, since a disabled entry takes no focus.
            _search.IsEnabled = true;
            _search.Focus();
        }

        public void DisableSearchText()
        {
            // IsEnabled is left unchanged. Unfocusing a focused entry runs the Unfocused handler,
            // which dims the underline and calls onLoseFocus.
            _search.Text = string.Empty;
            _search.Unfocus();
        }
    }
}
