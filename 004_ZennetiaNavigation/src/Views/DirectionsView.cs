/*
 * Shows turn-by-turn guidance as two tappable sections: a current section with the turn icon, the
 * distance and the street, and a next section with a "then" label, the next icon and the next
 * street. The constructor builds the labels and images once and binds them to the view model.
 * UpdateLayout throws away the two inner layouts, rebuilds them and places the same controls
 * again, with geometry chosen by safety mode, orientation and screen size. The constructor adds no
 * children, so nothing shows until IsSafety is set or UpdateLayout is called.
 */
using System;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Helpers.Extensions;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class DirectionsView : RelativeLayout
    {
        /// <summary>
        /// These controls live for the whole life of the view; each UpdateLayout only moves them
        /// into new parent layouts and resets their fonts and alignment.
        /// </summary>
        Label _distance, _currentStreet, _then, _nextStreet;
        readonly Image _currentIcon,
                      _nextIcon;
        readonly GuidanceViewModel _viewModel;
        readonly INavigationManager _navigationManager;
        /// <summary>
        /// Decides the orientation treatment in UpdateLayout, while the font scaling there reads
        /// _viewModel.InSafetyGuidance directly, so the two can differ after IsSafety is set.
        /// </summary>
        bool _isSafetyMode;
        /// <summary>
        /// Recreated on every UpdateLayout; the tap handler compares its sender with the current
        /// instance to choose which instruction to announce.
        /// </summary>
        RelativeLayout _current, _next;

        public bool IsSafety
        {
            // Every assignment rebuilds the whole layout, even when the value does not change.
            set
            {
                _isSafetyMode = value;
                UpdateLayout();
            }
            get { return _isSafetyMode; }
        }

        public DirectionsView(GuidanceViewModel viewModel, INavigationManager navigationManager)
        {
            _viewModel = viewModel;
            _navigationManager = navigationManager;
            BindingContext = viewModel;
            // Copies the initial mode into the field without calling UpdateLayout, so the view
            // starts empty.
            _isSafetyMode = viewModel.InSafetyGuidance;

            VerticalOptions = LayoutOptions.CenterAndExpand;

            _then = BuildLabel();

            _then.Text = Zennetia.Navigation.Platform.Translate("word/upper/then");

            // The binding paths resolve against the view model once the label sits inside this
            // view, because BindingContext is inherited from the parent.
            _then.SetBinding(Label.TextColorProperty, "CurrentPalette.NavigationBarForeground");
            // Hides the "then" label when the view model reports no following maneuver.
            _then.SetBinding(IsVisibleProperty, "HasNextManeuver");

            _distance = BuildLabel();
            _distance.SetBinding(Label.TextProperty, new Binding("CurrentDistance", converter: new DistanceFormatter(true)));
            _distance.SetBinding(Label.TextColorProperty, "CurrentPalette.NavigationBarForeground");

            _currentStreet = BuildLabel();
            _currentStreet.AutomationId = "Directions.CurrentStreet";
            _currentStreet.SetBinding(Label.TextProperty, "CurrentStreet");
            _currentStreet.SetBinding(Label.TextColorProperty, "CurrentPalette.NavigationBarForeground");

            _currentIcon = new Image { VerticalOptions = LayoutOptions.FillAndExpand };
            _currentIcon.SetBinding(Image.SourceProperty, "CurrentTurnIconSource");
            _currentIcon.SetBinding(OpacityProperty, "TurnIconOpacity");

            _nextStreet = BuildLabel();
            _nextStreet.AutomationId = "Directions.NextStreet";
            _nextStreet.SetBinding(Label.TextProperty, "NextStreet");
            _nextStreet.SetBinding(Label.TextColorProperty, "CurrentPalette.NavigationBarForeground");
            _nextIcon = new Image { VerticalOptions = LayoutOptions.FillAndExpand };
            _nextIcon.SetBinding(Image.SourceProperty, "NextTurnIconSource");
            _nextIcon.SetBinding(OpacityProperty, "CurrentPalette.TurnIconOpacity");
        }

        /// <summary>
        /// A view can have only one parent, so the reused controls are taken out of the old inner
        /// layouts before the new ones are built; Clear then drops whatever is left in this view.
        /// </summary>
        void ClearChildren()
        {
            if (_current != null)
            {
                _current.Children.Remove(_currentStreet);
                _current.Children.Remove(_distance);
                _current.Children.Remove(_currentIcon);
            }

            if (_next != null)
            {
                _next.Children.Remove(_nextStreet);
                _next.Children.Remove(_nextIcon);
                _next.Children.Remove(_then);
            }

            Children.Remove(_next);
            Children.Remove(_current);
            Children.Clear();
        }

        public void UpdateLayout()
        {
            Padding = new Thickness(UISizeManager.ScaledY(16));

            // On the first call there is nothing to detach.
            if (Children.Count > 0)
            {
                ClearChildren();
            }

            _current = new RelativeLayout();
            _next = new RelativeLayout();

            // Safety mode always uses the landscape arrangement for the current section, even on a
            // portrait device.
            var landscape = IsSafety || UIHelper.IsLandscape;
            bool largeLandscape;

            // largeLandscape selects the stacked next section (then, icon and street centred one
            // above another). On large screens in safety mode it holds in portrait or when
            // App.ShouldShowHos is false; outside safety mode it needs landscape and
            // App.ShouldShowHos false. Smaller screens use it only in safety mode while in
            // portrait.
            if (UISizeManager.IsLargeScreen)
            {
                largeLandscape = IsSafety ? UIHelper.IsPortrait || !App.ShouldShowHos : UIHelper.IsLandscape && !App.ShouldShowHos;
            }
            else
            {
                largeLandscape = IsSafety ? UIHelper.IsPortrait : false;
            }

            // sectionFactor is the share of the height given to the current section; the next
            // section takes the rest. Example: a large screen in landscape outside largeLandscape
            // gives 0.77, so a 400-high view gets 308 for the current section and 92 for the next.
            double currentVerticalIconFactor, sectionFactor = default(double);

            if (landscape)
            {
                if (largeLandscape)
                {
                    sectionFactor = 0.56;
                }
                else if (UISizeManager.IsSmallScreen)
                {
                    sectionFactor = UIHelper.IsLandscape ? 0.8 : 0.74;
                }
                else
                {
                    sectionFactor = 0.77;
                }
                currentVerticalIconFactor = 0.35;
            }
            else
            {
                sectionFactor = 0.7;
                currentVerticalIconFactor = 0.76;
            }

            var fontScale = 1d;
            var vertOffset = UISizeManager.ScaledY(10);

            // Large-screen portrait safety guidance shrinks the icon and the stacked next section.
            // Example: landscape icon factor 0.35 × 0.89 = 0.3115, with a larger top offset.
            if (_viewModel.InSafetyGuidance && UISizeManager.IsLargeScreen && UIHelper.IsPortrait)
            {
                fontScale = 0.89;
                currentVerticalIconFactor *= fontScale;
                vertOffset = UISizeManager.ScaledY(25);
            }


            _currentStreet.LineBreakMode = LineBreakMode.WordWrap;
            _currentStreet.MaxLines = UISizeManager.IsSmallScreen && UIHelper.IsPortrait ? 3 : 3;
            _nextStreet.MaxLines = 2;
            _nextStreet.LineBreakMode = LineBreakMode.WordWrap;


            // Landscape: icon at the top, distance to its right, and the street across the full
            // width below the icon.
            if (landscape)
            {
                // The icon width follows the parent width and its height follows the parent
                // height. Example: a 600×300 section with factor 0.35 gives x = (600 − 105) / 3.5
                // ≈ 141, width 210, height 105.
                _current.Children.Add(_currentIcon,
                                      Constraint.RelativeToParent(parent => (parent.Width - (parent.Height * currentVerticalIconFactor)) / (3.5)),
                                      Constraint.Constant(vertOffset),
                                      Constraint.RelativeToParent(parent => parent.Width * currentVerticalIconFactor),
                                      Constraint.RelativeToParent(parent => parent.Height * currentVerticalIconFactor));

                _distance.HorizontalTextAlignment = TextAlignment.Center;
                _distance.VerticalTextAlignment = TextAlignment.Center;
                _distance.FontSize = UISizeManager.IsSmallScreen ? 30 : 50;
                // Very small screens take a smaller size than the small-screen value chosen just
                // above.
                if (UISizeManager.ScreenSize == ScreenSize.VerySmall)
                {
                    _distance.FontSize = 30;
                }

                // The distance fills the right 3.5/8 of the section and starts halfway down the
                // icon's bottom edge.
                _current.Children.Add(_distance,
                                      Constraint.RelativeToParent(parent => parent.Width * 4.5 / 8),
                                      Constraint.RelativeToView(_currentIcon, (parent, sibling) => sibling.Bounds.Bottom / 2),
                                      Constraint.RelativeToParent(parent => parent.Width * 3.5 / 8));

                _currentStreet.FontSize = UISizeManager.IsSmallScreen ? 26 : 40;
                if (UISizeManager.ScreenSize == ScreenSize.VerySmall)
                {
                    _currentStreet.FontSize = 20;
                }
                _currentStreet.HorizontalTextAlignment = TextAlignment.Center;
                _currentStreet.VerticalTextAlignment = TextAlignment.Start;
                _current.Children.Add(_currentStreet,
                                      Constraint.Constant(0),
                                      Constraint.RelativeToView(_currentIcon, (parent, sibling) => sibling.Bounds.Bottom),
                                      Constraint.RelativeToParent(parent => parent.Width));

                // Inset by 5 on each side, so the width is the parent width minus 10.
                Children.Add(_current,
                             Constraint.Constant(5),
                             Constraint.Constant(0),
                             Constraint.RelativeToParent(parent => parent.Width - 10),
                             Constraint.RelativeToParent(parent => parent.Height * sectionFactor));
            }
            else
            {
                // Portrait: a square icon on the left, vertically centred. Example: height 200
                // with factor 0.76 gives a side of 152 and y = 200 × 0.24 / 2 = 24.
                _current.Children.Add(_currentIcon,
                                      Constraint.Constant(0),
                                      Constraint.RelativeToParent(parent => (parent.Height * (1 - currentVerticalIconFactor)) / 2),
                                      Constraint.RelativeToParent(parent => parent.Height * currentVerticalIconFactor),
                                      Constraint.RelativeToParent(parent => parent.Height * currentVerticalIconFactor));

                _distance.HorizontalTextAlignment = TextAlignment.Start;
                _distance.FontSize = UISizeManager.IsSmallScreen ? 24 : 46;
                if (UISizeManager.ScreenSize == ScreenSize.VerySmall)
                {
                    _distance.FontSize = 20;
                }
                // The distance starts at the icon's right edge and takes the width that remains.
                _current.Children.Add(_distance,
                                      Constraint.RelativeToView(_currentIcon, (parent, sibling) => sibling.Bounds.Right),
                                      Constraint.Constant(10),
                                      Constraint.RelativeToView(_currentIcon, (parent, sibling) => parent.Width - sibling.Width));

                // The constraint lambdas capture sectionFactor itself, so this later assignment is
                // the value used when the section is measured.
                if (UISizeManager.IsSmallScreen)
                {
                    sectionFactor = UIHelper.IsLandscape ? 0.8 : 0.65;
                    _currentStreet.FontSize = 24;
                    if (UISizeManager.ScreenSize == ScreenSize.VerySmall)
                    {
                        _currentStreet.FontSize = 20;
                    }
                }
                else
                {
                    _currentStreet.FontSize = 32;
                }

                _currentStreet.HorizontalTextAlignment = TextAlignment.Start;
                _currentStreet.VerticalTextAlignment = TextAlignment.Start;
                // The street lines up under the distance, 5 below it, and is 10 narrower than the
                // space beside the icon.
                _current.Children.Add(_currentStreet,
                                      Constraint.RelativeToView(_distance, (parent, sibling) => sibling.X),
                                      Constraint.RelativeToView(_distance, (parent, sibling) => sibling.Bounds.Bottom + 5),
                                      Constraint.RelativeToView(_currentIcon, (parent, sibling) => parent.Width - sibling.Width - 10));

                Children.Add(_current,
                             Constraint.Constant(0),
                             Constraint.Constant(0),
                             Constraint.RelativeToParent(parent => parent.Width),
                             Constraint.RelativeToParent(parent => parent.Height * sectionFactor));


            }

            // Stacked next section: the factors are shares of the next section's height for the
            // label, the icon and the street. On larger screens they also take fontScale, for
            // example 0.43 × 0.89 ≈ 0.383 for the icon.
            if (largeLandscape)
            {
                double thenVerticalThenFactor = 0.14;
                double thenVerticalIconFactor = 0.4;
                double thenVerticalStreetFactor = 0.38;
                var padding = UISizeManager.ScaledY(6);

                var fontSize = UISizeManager.IsSmallScreen ? 22 : 26;
                _nextStreet.FontSize = fontSize;
                _then.FontSize = fontSize;

                if (UISizeManager.IsSmallScreen)
                {
                    thenVerticalThenFactor = 0.14;
                    thenVerticalIconFactor = 0.36;
                    thenVerticalStreetFactor = 0.34;
                }
                else
                {
                    thenVerticalThenFactor = 0.15;
                    thenVerticalIconFactor = 0.43;
                    thenVerticalStreetFactor = 0.42;

                    thenVerticalThenFactor *= fontScale;
                    thenVerticalIconFactor *= fontScale;
                    thenVerticalStreetFactor *= fontScale;

                }

                _then.VerticalTextAlignment = TextAlignment.End;
                _then.HorizontalTextAlignment = TextAlignment.Center;
                _next.Children.Add(_then,
                                   Constraint.Constant(0),
                                   Constraint.Constant(0),
                                   Constraint.RelativeToParent(parent => parent.Width),
                                   Constraint.RelativeToParent(parent => parent.Height * thenVerticalThenFactor));

                // Square icon, centred horizontally, placed below the "then" label with a scaled
                // gap.
                _next.Children.Add(_nextIcon,
                                   Constraint.RelativeToParent(parent => (parent.Width - (parent.Height * thenVerticalIconFactor)) / 2),
                                   Constraint.RelativeToView(_then, (parent, sibling) => sibling.Y + sibling.Height + padding),
                                   Constraint.RelativeToParent(parent => parent.Height * thenVerticalIconFactor),
                                   Constraint.RelativeToParent(parent => parent.Height * thenVerticalIconFactor));


                _nextStreet.HorizontalTextAlignment = TextAlignment.Center;
                _nextStreet.VerticalTextAlignment = TextAlignment.Start;
                _next.Children.Add(_nextStreet,
                                   Constraint.Constant(0),
                                   Constraint.RelativeToView(_nextIcon, (parent, sibling) => sibling.Y + sibling.Height + padding),
                                   Constraint.RelativeToParent(parent => parent.Width),
                                   Constraint.RelativeToParent(parent => parent.Height * thenVerticalStreetFactor));

                // Starts at the bottom of the current section and takes the remaining height.
                Children.Add(_next,
                    Constraint.Constant(0),
                    Constraint.RelativeToView(_current, (parent, sibling) => sibling.Bounds.Bottom),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToView(_current, (parent, sibling) => parent.Height - sibling.Height));
            }
            else
            {
                // Single row: the "then" label, the icon and the street placed side by side.
                var fontSize = UISizeManager.IsSmallScreen ? 22 : 24;
                var pad = UISizeManager.ScaledY(6);

                _then.VerticalTextAlignment = TextAlignment.Center;
                _then.HorizontalTextAlignment = TextAlignment.Start;
                _then.FontSize = fontSize;

                // A null width lets the label take its requested width, so the icon follows
                // directly after the text.
                _next.Children.Add(_then,
                    Constraint.Constant(pad),
                    Constraint.Constant(0),
                    null,
                    Constraint.RelativeToParent(parent => parent.Height));

                _next.Children.Add(_nextIcon,
                    Constraint.RelativeToView(_then, (parent, sibling) => sibling.X + sibling.Width),
                    Constraint.Constant(0),
                    null,
                    Constraint.RelativeToParent(parent => parent.Height * 0.95));

                // In the landscape arrangement the row is sized to its content and centred.
                // Otherwise it spans the full width.
                bool small = landscape;

                _nextStreet.FontSize = fontSize;
                _nextStreet.HorizontalTextAlignment = TextAlignment.Start;
                _nextStreet.VerticalTextAlignment = TextAlignment.Center;

                if (small)
                {
                    // Measured on each layout pass, so the width follows the current street text.
                    Func<RelativeLayout, double> getStreetWidth = parent =>
                                                                    _nextStreet.Measure(parent.Width, parent.Height).Request.Width;

                    // The street width is the smaller of its requested width and the room right of
                    // the icon. Example: parent width 500 with the icon ending at 180 leaves 320;
                    // a 400 request is cut to 320, while a 250 request stays 250.
                    _next.Children.Add(_nextStreet, Constraint.RelativeToView(_nextIcon, (parent, sibling) => sibling.X + sibling.Width),
                                       Constraint.Constant(0),
                                       Constraint.RelativeToView(_nextIcon,
                                                                 (parent, sibling) => getStreetWidth(parent) > parent.Width - sibling.X -
                                                                                      sibling.Width
                                                                                          ? parent.Width - sibling.X -
                                                                                            sibling.Width
                                                                                          : getStreetWidth(parent)),
                                       Constraint.RelativeToParent(parent => parent.Height));


                    // The measured row width centres the section: x = (parent width − row width) /
                    // 2.
                    Func<RelativeLayout, double> getNextWidth = parent => _next.Measure(parent.Width, parent.Height).Request.Width;

                    Children.Add(_next,
                        Constraint.RelativeToParent(parent => (parent.Width - getNextWidth(parent)) / 2),
                        Constraint.RelativeToView(_current, (parent, sibling) => sibling.Bounds.Bottom),
                        null,
                        Constraint.RelativeToView(_current, (parent, sibling) => parent.Height - sibling.Height));
                }
                else
                {

                    // Outside the landscape arrangement the street fills all the space to the
                    // right of the icon.
                    _next.Children.Add(_nextStreet,
                                       Constraint.RelativeToView(_nextIcon, (parent, sibling) => sibling.X + sibling.Width),
                                       Constraint.Constant(0),
                                       Constraint.RelativeToView(_nextIcon, (parent, sibling) => parent.Width - sibling.X - sibling.Width),
                                       Constraint.RelativeToParent(parent => parent.Height));

                    Children.Add(_next,
                        Constraint.Constant(0),
                        Constraint.RelativeToView(_current, (parent, sibling) => sibling.Bounds.Bottom),
                        Constraint.RelativeToParent(parent => parent.Width),
                        Constraint.RelativeToView(_current, (parent, sibling) => parent.Height - sibling.Height));
                }
            }

            // A new recognizer is made on each rebuild and attached to both new sections. The
            // sender is the tapped section. It is dimmed to half opacity, then ProxyFadeTo(1) is
            // called on it.
            var touchGestureRecognizer = new TapGestureRecognizer();
            touchGestureRecognizer.Tapped += (sender, eventArgs) =>
            {
                (sender as View).Opacity = 0.5;
                (sender as View)?.ProxyFadeTo(1);
                // Only a tap on the current section announces the current instruction; a tap on
                // anything else announces the next one.
                if (sender == _current)
                {
                    _navigationManager.AnnounceCurrentInstruction();
                }
                else
                {
                    _navigationManager.AnnounceNextInstruction();
                }
            };

            _current.GestureRecognizers.Add(touchGestureRecognizer);
            _next.GestureRecognizers.Add(touchGestureRecognizer);

            // The same ProxyFadeTo(1) call is applied to the whole view after each rebuild.
            this.ProxyFadeTo(1);

        }

        /// <summary>
        /// Shared label defaults. UpdateLayout overwrites the font size of all four labels in every
        /// branch, so the heading size applies only before the first layout.
        /// </summary>
        Label BuildLabel() =>
            new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Heading, true)
            };
    }
}
