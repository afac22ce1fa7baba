/*
 * Shows the user's saved feedback locations as a list below a custom navigation bar, with a
 * centred message laid over the list area that takes its visibility from FeedbackItems. The
 * constructor builds the views and applies the current palette. OnAppearing then takes the view
 * model from BindingContext, which the row templates need, and acts on the outcome of any edit.
 * Appearing and item taps go to the view model's load and edit commands, and the list's selection
 * binds two-way to SelectedFeedback.
 */
using System;
using System.Linq.Expressions;
using Zennetia.Navigation.ViewModels.Feedback;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.ServiceDependencies;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.GeogossticsSDK;
using Zennetia.GeoBase;
using Zennetia.Navigation.AppEvents;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Localisation;
using Zennetia.Navigation.Moles;
using Zennetia.Navigation.Parsing;
using Zennetia.Navigation.Views;
using Zennetia.Navigation.Settings.Experiments;
using FeedbackLocation = Zennetia.Navigation.Feedback.FeedbackModel;

namespace Zennetia.Navigation.Pages
{
    public class FeedbackLocationsPage : BasePage
    {
        #region Bindable, observable and dependency properties

        public static BindableProperty CellTextColorProperty = BindableProperty.Create
            (nameof(CellTextColor), typeof(Color), typeof(FeedbackLocationsPage), Color.White,
            BindingMode.OneWay);

        public Color CellTextColor
        {
            get { return (Color) GetValue(CellTextColorProperty); }
            set { SetValue(CellTextColorProperty, value); }
        }

        #endregion

        #region Private fields and properties

        private EventToCommandBehavior _selectedItemNavigation;
        private EventToCommandBehavior _pageAppearing;
        private Label _emptyFeedbackIndicator;
        private ListView _listView;
        private FeedbackLocationsPageViewModel _viewModel;

        #endregion

        #region Constructors

        public FeedbackLocationsPage()
        {
            this.BindText("word/locations");
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Must come after InitializeComponent, because UpdateColors writes to the list and the
            // empty-state label that it creates.
            UpdateColors(ColorPalette.CurrentPalette);
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Builds every view in code. The list sits directly under the navigation bar and fills the
        /// rest of the parent: with a parent 800 high and a bar 60 high, it starts at y 60 and is
        /// 740 high. The empty-state label covers the same region through lambda constraints. Taps
        /// on list items run EditFeedbackCommand, and each Appearing event runs
        /// LoadFeedbackCommand.
        /// </summary>
        private void InitializeComponent()
        {
            _navigationBar = new NavigationBar(Title, BadgeButton.BackArrow, ActionCommandBindingHelper.GenerateAction(this, "BackCommand"));
            _navigationBar.BackButton.AutomationId = "MarkedLocations.ButtonBack";

            _listView = new ListView
            {
                HasUnevenRows = true,
                AutomationId = "MarkedLocations.LocationList",
            };

            _listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(FeedbackLocationsPageViewModel.FeedbackItems));
            _listView.SetBinding(ListView.SelectedItemProperty, nameof(FeedbackLocationsPageViewModel.SelectedFeedback), BindingMode.TwoWay);

            _emptyFeedbackIndicator = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Heading),
            };
            var converter = new EmptyFeedbackToBooleanConverter { ValueIfEmpty = true };
            _emptyFeedbackIndicator.SetBinding(IsVisibleProperty, nameof(FeedbackLocationsPageViewModel.FeedbackItems), converter: converter);
            _emptyFeedbackIndicator.SetBinding(Label.TextProperty, nameof(FeedbackLocationsPageViewModel.EmptyFeedbackMessage));

            _selectedItemNavigation = new EventToCommandBehavior(this);
            _selectedItemNavigation.SetBinding(EventToCommandBehavior.CommandProperty, nameof(FeedbackLocationsPageViewModel.EditFeedbackCommand));
            _selectedItemNavigation.Attach<ItemTappedEventArgs>(eh => _listView.ItemTapped += eh);

            _pageAppearing = new EventToCommandBehavior(this);
            _pageAppearing.SetBinding(EventToCommandBehavior.CommandProperty, nameof(FeedbackLocationsPageViewModel.LoadFeedbackCommand));
            _pageAppearing.Attach(eh => Appearing += eh);

            var mainLayout = new RelativeLayout();
            mainLayout.Children.Add(_navigationBar,
                                xConstraint: Constraint.Constant(0),
                                yConstraint: Constraint.Constant(0),
                                widthConstraint: Constraint.RelativeToParent(rl => rl.Width));
            mainLayout.Children.Add(_listView,
                                xConstraint: Constraint.Constant(0),
                                yConstraint: Constraint.RelativeToView(_navigationBar, (rl, v) => v.Height),
                                widthConstraint: Constraint.RelativeToParent(rl => rl.Width),
                                heightConstraint: Constraint.RelativeToView(_navigationBar, (rl, v) => rl.Height - v.Height));
            mainLayout.Children.Add(_emptyFeedbackIndicator,
                                    () => 0,
                                    () => _navigationBar.Bounds.Bottom,
                                    () => mainLayout.Width,
                                    () => mainLayout.Height - _navigationBar.Bounds.Bottom);

            SetContent(mainLayout, false);
        } 

        /// <summary>
        /// Builds one list row. A header shows LocalTimeCollected in the "f" pattern (full date
        /// with short time, in the current culture) above the geocoded address, which the converter
        /// reduces to one line. Colours come straight from the captured palette, so they change
        /// only when UpdateColors builds a new template. _viewModel must already be set by
        /// OnAppearing, because the automation id reads its FeedbackItemIndex when the row is
        /// built.
        /// </summary>
        private ViewCell CreateCellTemplate(IColorScheme palette)
        {
            var header = new Label { FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow) };
            header.TextColor = palette.NonMapForeground;
            var headerBinding = new Binding("LocalTimeCollected", stringFormat: "{0:f}");
            header.SetBinding(Label.TextProperty, headerBinding);

            var cellText = new Label { AutomationId = $"MarkedLocations.Item{_viewModel.FeedbackItemIndex}", FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow) };
            var converter = new FeedbackLocationSingleLineAddressConverter();
            cellText.TextColor = palette.NonMapForeground;
            cellText.SetBinding(Label.TextProperty, nameof(FeedbackLocation.GeocodedLocation), converter: converter);

            var leftMargin = UISizeManager.ScaledX(10);
            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = new Thickness(leftMargin, 0.0),
                BackgroundColor = Color.Transparent,
            };
            layout.Children.Add(header);
            layout.Children.Add(cellText);

            var cell = new ViewCell
            {
                View = layout
            };

            return cell;
        }

        #endregion

        #region Overriden methods

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Title = string.Empty;
            this.BindText("word/locations");

            // BindingContext must be a FeedbackLocationsPageViewModel by the time the page
            // appears; the as-cast gives null for any other type.
            _viewModel = BindingContext as FeedbackLocationsPageViewModel;
            // Resetting it clears the list's highlighted row through the two-way SelectedItem
            // binding.
            _viewModel.SelectedFeedback = null;
            InterpretState();
        }

        protected override void OnSizeChanged(object sender, EventArgs e)
        {
            var safeAreaInsets = UIHelper.SafeAreaInsets;
            // Only the list is inset. Top stays 0 because the navigation bar already sits above
            // it.
            _listView.Margin = new Thickness(
                left: safeAreaInsets.Left, 
                top: 0,
                right: safeAreaInsets.Right,
                bottom: safeAreaInsets.Bottom);
            _deviceStatusBarBackground.HeightRequest = UIHelper.StatusBarHeight;
        }

        public override void UpdateColors(IColorScheme palette)
        {
            base.UpdateColors(palette);
            BackgroundColor = palette.NonMapBackground;

            _listView.SeparatorColor = palette.NonMapMutedForeground;
            _listView.BackgroundColor = palette.NonMapBackground;
            // A new template is needed on each palette change, because row colours are assigned
            // directly rather than bound.
            _listView.ItemTemplate = new DataTemplate(() => CreateCellTemplate(palette));

            _emptyFeedbackIndicator.BackgroundColor = palette.NonMapBackground;
            _emptyFeedbackIndicator.TextColor = palette.NonMapMutedForeground;
        }

        /// <summary>
        /// Applies the result left by the edit flow. "delete" and "send" go to the view model,
        /// "cancel" does nothing, a null result returns early, and any other string is only logged.
        /// </summary>
        private void InterpretState()
        {
            EditFeedbackResultViewModel editResult = _viewModel.EditResult;
            if (editResult == null)
                return;
            if (editResult.Result == "delete")
            {
                _viewModel.DeleteEditedFeedback();
            }
            else if (editResult.Result == "send")
            {
                _viewModel.SendEditedFeedback();
            }
            else if (editResult.Result != "cancel")
            {
                Logger.Log("Unknown edit result: " + editResult.Result);
            }
        }

        #endregion
    }
}
