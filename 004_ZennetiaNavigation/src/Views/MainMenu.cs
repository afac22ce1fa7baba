/*
 * Builds a navigation drawer menu as a RelativeLayout. It has a header band, an avatar showing
 * initials, a user row with a toggle button, a scrollable list of menu entries, and a driver-info
 * panel that covers the list in the same rectangle. The constructor only stores dependencies and
 * sets the binding context. Layout builds every child, and Refresh, ShowMenuItems and UpdateColors
 * depend on fields that Layout assigns. Font sizes and paddings are bound to the view model's
 * InvalidateFlipSignal, so Resize can make them recompute. ShowMenuItems and ShowDriverInfo swap
 * between the list and the panel, and SetActiveButton highlights entries recorded by BuildButton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.Navigation.AppRequests;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
  public class MainMenu : RelativeLayout
  {
    #region UI Elements

    /// <summary>
    /// Pairs each menu entry's label with its tappable view so SetActiveButton can recolour both.
    /// BuildButton fills it and Layout clears it first, so calling Layout again does not keep
    /// entries from the earlier build.
    /// </summary>
    readonly List<Tuple<Label, View>> _buttons = new List<Tuple<Label, View>>();
    
    /// <summary>
    /// The sizes are held as delegates rather than numbers, so each layout constraint re-reads the
    /// current scaled value when it is evaluated instead of keeping a size captured once.
    /// </summary>
    Func<double>  getTopBoxHeight = () => UISizeManager.GetElementSize(UISizeManager.ElementIds.MainMenuHeaderHeight);
    
    Func<double>  getPaddingX = () => UISizeManager.ScaledX(paddingX);
    Func<double>  getMenuSpacing = () => UISizeManager.ScaledY(menuSpacing);
    Func<double>  getStatusBarHight = () => UIHelper.StatusBarHeight;
    
    /// <summary>
    /// Top edge shared by the menu list, the driver panel and both LayoutTo animations, so they
    /// line up. It is header height plus scaled 8 plus status bar; for example 100 + 8 + 20 = 128.
    /// </summary>
    Func<double>  getButtonTop = () => UISizeManager.GetElementSize(UISizeManager.ElementIds.MainMenuHeaderHeight) + UISizeManager.ScaledY(8) + UIHelper.StatusBarHeight;

    /// <summary>
    /// Holds exactly one of the two badge buttons at a time, whichever one switches to the other
    /// view.
    /// </summary>
    ContentView      _toggleButtonContainer = new ContentView();
    StackLayout      _driverOptions;
    MenuHeaderBackground _header;
    Label                _username;
    Label                _email;
    Label                _emailTitle;
    Label                _phoneNumber;
    Label                _phoneNumberTitle;
    Button               _logOutButton;
    BadgeButton          _buttonShowDriverInfo;
    BadgeButton          _buttonShowMenuItems;
    StackLayout     _menuList;
    /// <summary>
    /// Kept so its visibility and text can be bound after BuildButton has created it.
    /// </summary>
    View _menuItemIntegratedApp;

    IColorScheme _colorScheme;

    #endregion

    #region Fields

    /// <summary>
    /// Set only at the end of Layout; UpdateColors returns early until then because the controls it
    /// recolours do not yet exist.
    /// </summary>
    bool _didLayout;

    // Layout constants
    const double paddingX = 16;
    /// <summary>
    /// Vertical gap left free below the menu list and the driver panel.
    /// </summary>
    const double menuSpacing = 8;

    public View _avatar;

    /// <summary>
    /// Remembered so UpdateColors can reapply the highlight after a palette change; SetActiveButton
    /// compares it with each label's current Text.
    /// </summary>
    string _activeButton = "/pages/navbar/map";
    Zennetia.Navigation.Locale.ITranslator _translator;
    IPreferenceService                    _preferenceService;
    Zennetia.Navigation.ViewModels.MainMenuViewModel _viewModel;
    View                                  _mainMenuView;

    #endregion

    #region Constructor and event handlers

    /// <summary>
    /// Only stores dependencies; no children exist until Layout runs. Setting BindingContext here
    /// lets every string-path binding made later (InvalidateFlipSignal, Email,
    /// CurrentPalette.MenuText and so on) resolve against the view model through inherited context.
    /// </summary>
    public MainMenu(Zennetia.Navigation.ViewModels.MainMenuViewModel viewModel, IPreferenceService preferenceService, ITranslator translator)
    {
      _viewModel = viewModel;
      this.BindingContext = _viewModel;

      this.SizeChanged += new EventHandler(Resize);
      _preferenceService = preferenceService;
      _translator = translator;
      _colorScheme = ColorPalette.CurrentPalette;
    }

    /// <summary>
    /// Changing the flip signal reruns every converter bound to it, so font sizes and paddings are
    /// recomputed for the new size. The safe-area padding is then reapplied.
    /// </summary>
    void Resize(object sender, EventArgs args)
    {
      _viewModel.UpdateInvalidateFlipSignal();
      HandleConflictWithNotch();
    }

    /// <summary>
    /// Rebuilds the whole menu from scratch each call. The driver panel is added after the list so
    /// it is drawn above it in the same rectangle. BuildUsername must run before any call to
    /// ShowMenuItems, because it creates the two toggle buttons. _didLayout is set only after every
    /// field is assigned.
    /// </summary>
    public void Layout()
    {
      _buttons.Clear();
      this.Children.Clear();
      _header = new MenuHeaderBackground();

      Func<double> getTopGap = () => UISizeManager.ScaledY(12);
      Func<double> getAvatarSize = () => UISizeManager.ScaledXY(60);

      // The header sits below the status bar, spans the parent's full width and takes the header
      // height.
      this.Children.Add(_header,
                        Constraint.Constant(0),
                        Constraint.FromExpression(() => UIHelper.StatusBarHeight),
                        Constraint.RelativeToParent(parent => parent.Width),
                        Constraint.FromExpression(() => getTopBoxHeight()));

      _avatar = BuildAvatar();
      // Square avatar at the left padding, 12 scaled units below the status bar.
      this.Children.Add(_avatar,
                        Constraint.FromExpression(() => getPaddingX()),
                        Constraint.FromExpression(() => getStatusBarHight() + getTopGap()),
                        Constraint.FromExpression(() => getAvatarSize()),
                        Constraint.FromExpression(() => getAvatarSize()));

      var userName = BuildUsername();
      // Starts directly under the avatar and fills the rest of the header. For example, a header
      // of 100 minus a gap of 12 minus an avatar of 60 leaves a row 28 high.
      this.Children.Add(userName,
                        Constraint.FromExpression(() => getPaddingX()),
                        Constraint.FromExpression(() => getStatusBarHight() + getTopGap() + getAvatarSize()),
                        Constraint.RelativeToParent(parent => parent.Width),
                        Constraint.FromExpression(() => getTopBoxHeight() - getTopGap() - getAvatarSize()));

      var list = BuildButtonList();
      // The ScrollView is wrapped in a StackLayout so HandleConflictWithNotch can inset it through
      // the StackLayout's Padding.
      _menuList = new StackLayout
                  {
                    Children =
                    {
                      new ScrollView
                      {
                        Orientation = ScrollOrientation.Vertical,
                        IsClippedToBounds = true,
                        Content = list
                      }
                    }
                  };
      // Height is the screen height minus the button top minus spacing; for example 800 - 128 - 8
      // = 664.
      this.Children.Add(_menuList,
                        Constraint.Constant(0),
                        Constraint.FromExpression(() => getButtonTop()),
                        Constraint.RelativeToParent(parent => parent.Width),
                        Constraint.FromExpression(() => UIHelper.Height - getButtonTop() - getMenuSpacing()));

      // Driver options view
      _driverOptions = BuildDriverOptions();
      // Occupies exactly the list's rectangle; the visibility toggles decide which of the two
      // shows.
      this.Children.Add(_driverOptions,
                        Constraint.Constant(0),
                        Constraint.FromExpression(() => getButtonTop()),
                        Constraint.RelativeToParent(parent => parent.Width),
                        Constraint.FromExpression(() => UIHelper.Height - getButtonTop() - getMenuSpacing()));

      _didLayout = true;
      HandleConflictWithNotch();
    }
    /// <summary>
    /// Applies only the left safe-area inset, to the menu list. The null check matters because
    /// SizeChanged can fire Resize before Layout has created the list.
    /// </summary>
    void HandleConflictWithNotch()
    {
      var insets = UIHelper.SafeAreaInsets;
      Thickness buttonRowPadding = new Thickness
      {
                           Left = insets.Left,
                           Right = 0,
                           Bottom = 0,
                           Top = 0
      };
      if (_menuList != null) _menuList.Padding = buttonRowPadding;
    }
    /// <summary>
    /// Scans every recorded entry. Each label whose text equals the title gets the selected
    /// colours, and every other entry is reset. A title that matches nothing clears all highlights
    /// but is still stored.
    /// </summary>
    public void SetActiveButton(string title)
    {
      foreach (var b in _buttons)
      {
        if (b.Item1.Text == title)
        {
          b.Item1.TextColor = ColorPalette.CurrentPalette.MenuSelectedText;
          b.Item2.BackgroundColor = ColorPalette.CurrentPalette.MenuSelectedBackground;
        }
        else
        {
          b.Item1.TextColor = ColorPalette.CurrentPalette.MenuText;
          b.Item2.BackgroundColor = Color.Transparent;
        }
      }
      _activeButton = title;
    }

    #endregion

    #region UI Builders

    /// <summary>
    /// The circle comes from a SuperBoxView that is resized whenever the layout changes size. The
    /// radius is half the width, so a width of 60 gives a radius of 30 and a full circle.
    /// </summary>
    View BuildAvatar()
    {
      var layout = new AbsoluteLayout();

      var initialis = new Label()
                      {
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = ThemeHelper.FromHex(0x0073CBFF),
                        FontSize = UISizeManager.ScaledXY(paddingX),
                      };

      // Resolves against the inherited view-model binding context.
      initialis.SetBinding(Label.TextProperty, "DriverInitials");

      var boxView = new SuperBoxView
                    {
                      HasShadow = false,
                      IsCircle = true,
                      Color = ThemeHelper.FromHex(0xC0DDF2FF),
                    };

      layout.SizeChanged += (sender, args) =>
                            {
                              boxView.BorderRadius = layout.Width / 2;
                              boxView.WidthRequest = layout.Width;
                              boxView.HeightRequest = layout.Height;
                              initialis.WidthRequest = layout.Width;
                              initialis.HeightRequest = layout.Width;
                            };

      layout.Children.Add(boxView);
      layout.Children.Add(initialis);

      return layout;
    }
    /// <summary>
    /// Builds the e-mail, phone and log-out panel and assigns the label and button fields that
    /// UpdateColors later recolours.
    /// </summary>
    StackLayout BuildDriverOptions()
    {
      _emailTitle = new Label { TextColor = ColorScheme.MenuText, Style = StyleHelper.GetStyle(StyleHelper.FontStyle.BoldStyle, StyleHelper.UIElementType.Label), VerticalTextAlignment = TextAlignment.Center };
      // The converter ignores the bound value; the binding only acts as a trigger to recompute the
      // font size whenever the signal changes.
      _emailTitle.SetBinding(Label.FontSizeProperty,
                             "InvalidateFlipSignal",
                             converter: new GenericFunctionConverter(_ => UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow)));

      UIHelper.BindText(_emailTitle, "/pages/common/email_address");
      _email = new Label { TextColor = ColorScheme.MenuText, VerticalTextAlignment = TextAlignment.Center };
      _email.SetBinding(Label.FontSizeProperty,
                        "InvalidateFlipSignal",
                        converter: new GenericFunctionConverter(_ => UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow)));
      _email.SetBinding(Label.TextProperty, "Email");

      _phoneNumberTitle = new Label { TextColor = ColorScheme.MenuText, Style = StyleHelper.GetStyle(StyleHelper.FontStyle.BoldStyle, StyleHelper.UIElementType.Label), VerticalTextAlignment = TextAlignment.Center };
      _phoneNumberTitle.SetBinding(Label.FontSizeProperty,
                                   "InvalidateFlipSignal",
                                   converter: new GenericFunctionConverter(_ => UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow)));

      UIHelper.BindText(_phoneNumberTitle, "phrase/phone_number");

      _phoneNumber = new Label { TextColor = ColorScheme.MenuText, VerticalTextAlignment = TextAlignment.Center };
      _phoneNumber.SetBinding(Label.FontSizeProperty,
                              "InvalidateFlipSignal",
                              converter: new GenericFunctionConverter(_ => UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow)));
      _phoneNumber.SetBinding(Label.TextProperty, "PhoneNumber");
      // Tapping this ends the session through App.Logout.
      _logOutButton = new Button { TextColor = ColorScheme.MenuText, Command = new Command(() => App.Logout()), BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.StartAndExpand };
      _logOutButton.SetBinding(Button.FontSizeProperty,
                               "InvalidateFlipSignal",
                               converter: new GenericFunctionConverter(_ => UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow)));

      UIHelper.BindText(_logOutButton, "phrase/log_out");
      _logOutButton.AutomationId = "NavMenu.Logout";

      var driverOptions = new StackLayout
             {
               BackgroundColor = ColorPalette.CurrentPalette.MenuBackground,
               Children =
               {
                 _emailTitle,
                 _email,
                 _phoneNumberTitle,
                 _phoneNumber,
                 new Rule(Rule.RuleOrientation.Horizontal, 0.5),
                 _logOutButton
               }
             };
      // The two-argument Thickness gives left and right ScaledX(16 + left inset) and top and
      // bottom ScaledX(16). For example, an inset of 44 gives ScaledX(60) on both sides. It is
      // recomputed on each flip-signal change.
      driverOptions.SetBinding(StackLayout.PaddingProperty,
                               "InvalidateFlipSignal",
                               converter: new GenericFunctionConverter(_ =>
                                                                       {
                                                                         var insets = UIHelper.SafeAreaInsets;
                                                                         return new Thickness(UISizeManager.ScaledX(paddingX + insets.Left),
                                                                                                      UISizeManager.ScaledX(paddingX));
                                                                       }));
      return driverOptions;
    }
    /// <summary>
    /// The order of Children below is the on-screen order of entries. The integrated-app entry
    /// takes its name from the view model and skips translation binding, because its text is bound
    /// to AppMenuDisplayName afterwards.
    /// </summary>
    View BuildButtonList()
    {
      _menuItemIntegratedApp = BuildButton(name: _viewModel.AppMenuDisplayName,
                                           icon: "workplan.png",
                                           action: () =>
                                                   {
                                                     GoToIntegratedApp(_viewModel.AppInfoIntegratedApp);
                                                   },
                                           shouldBindText: false);

      // Uses a custom action, so tapping it opens the map-data list page instead of calling
      // App.SetPage with the key.
      var mapDataButton = BuildButton("phrase/map_region",
                                      "map_data.png",
                                      "NavMenu.MapData",
                                      GoToMapDataPage);
      // Entries given no action navigate by calling App.SetPage with their own name key.
      _mainMenuView = new StackLayout
                      {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                          BuildButton("/pages/navbar/map", "map.png", "NavMenu.Map"),
                          BuildButton("/pages/frameheader/favorites", "favorites.png", "NavMenu.Favorites", GotoFavourites),
                          BuildButton("phrase/recent_places", "recent_places.png", "NavMenu.RecentPlaces", GotoRecentPlaces),
                          mapDataButton,
                          BuildButton("/pages/feedback/feedback", "feedback.png", "NavMenu.Feedback"),
                          BuildButton("settings/menu/alerts", "alerts.png", "NavMenu.Alerts"),
                          _menuItemIntegratedApp,
                          BuildDeveloperButton("Test TLS", "settings.png"),
                          BuildButton("/pages/navbar/settings", "settings.png", "NavMenu.Settings"),
                          BuildButton("/buttons/help", "help.png", "NavMenu.Help"),
                        }
                      };

      // Shown only while the view model's DisplayDataManifestPage is true.
      mapDataButton.SetBinding(IsVisibleProperty, "DisplayDataManifestPage");
      // A failure while binding the integrated-app entry is logged as a warning, and the menu is
      // still returned without those bindings.
      try
      {
        _menuItemIntegratedApp.SetBinding(IsVisibleProperty, "ShouldIntegratedAppMenuItemShow");
        _menuItemIntegratedApp.SetBinding(MenuButton.TextProperty, "AppMenuDisplayName");
      }
      catch (Exception e)
      {
        Logging.Logger.LogException(e, Logging.LogSeverity.Warning, e.ToString());
      }

      return _mainMenuView;
    }

    /// <summary>
    /// Updates the integrated-app status in the view model, then returns the drawer to the menu
    /// list.
    /// </summary>
    public void Refresh()
    {
      _viewModel.UpdateIntegratedAppStatus();
      ShowMenuItems();
    }

    /// <summary>
    /// Shows the list and hides the panel, and animates the panel to zero height over 250 ms. The
    /// toggle then offers the driver-info button.
    /// </summary>
    public void ShowMenuItems()
    {
      _toggleButtonContainer.Content = _buttonShowDriverInfo;
      _mainMenuView.IsVisible = true;
      _driverOptions.IsVisible = false;
      _driverOptions.LayoutTo(new Rectangle(0, getButtonTop(), UIHelper.Width, 0), 250, Easing.Linear);
    }

    /// <summary>
    /// Uses the "phrase/map_region" key only when a map-data bundle exists and lists at least one
    /// region; otherwise it uses "phrase/map_data". The entry is recorded in _buttons like any
    /// other.
    /// </summary>
    View BuildMapDataButton(IDataManager dataManager)
    {
      var mapDataBundle = dataManager.GetBundleForType(DataManifestType.MapDataManifestType);

      if (mapDataBundle != null &&
          mapDataBundle.RegionList.Count > 0)
      {
        return BuildButton("phrase/map_region", "map_data.png", "NavMenu.MapData");
      }
      else
      {
        return BuildButton("phrase/map_data", "map_data.png", "NavMenu.MapData");
      }
    }

    /// <summary>
    /// The reverse of ShowMenuItems: it hides the list and animates the panel from the button top
    /// to the full screen height.
    /// </summary>
    void ShowDriverInfo()
    {
      _toggleButtonContainer.Content = _buttonShowMenuItems;
      _mainMenuView.IsVisible = false;
      _driverOptions.IsVisible = true;
      _driverOptions.LayoutTo(new Rectangle(0, getButtonTop(), UIHelper.Width, UIHelper.Height), 250, Easing.Linear);
    }
    /// <summary>
    /// Creates the name label and both toggle buttons. The driver-info button starts in the
    /// container.
    /// </summary>
    StackLayout BuildUsername()
    {
      _username = new Label
                  {
                    Style = StyleHelper.GetStyle(StyleHelper.FontStyle.SemiBoldStyle, StyleHelper.UIElementType.Label),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.White,
                    LineBreakMode = LineBreakMode.NoWrap
                  };
      // Same trigger pattern as the panel labels: the signal value is ignored and only starts
      // recalculation.
      _username.SetBinding(Label.FontSizeProperty,
                           "InvalidateFlipSignal",
                           converter: new GenericFunctionConverter(_ => UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow)));

      _username.SetBinding(Label.TextProperty, "FullName");

      _buttonShowDriverInfo = new BadgeButton(BadgeButton.SortDown,
                                              Color.White,
                                              null,
                                              double.MaxValue,
                                              UISizeManager.GetFontSize(UISizeManager.FontSizeIds.IconButton))
      {
        VerticalOptions = LayoutOptions.Center,
        Command = new Command(ShowDriverInfo),
        AutomationId = "NavMenu.ButtonShowDriverInfo",
        IsVisible = true,
      };

      _buttonShowMenuItems = new BadgeButton(BadgeButton.SortUp,
                                             Color.White,
                                             null,
                                             double.MaxValue,
                                             UISizeManager.GetFontSize(UISizeManager.FontSizeIds.IconButton))
      {
        VerticalOptions = LayoutOptions.Center,
        Command = new Command(ShowMenuItems),
        AutomationId = "NavMenu.ButtonShowMenuItems",
        IsVisible = true,
      };

      _toggleButtonContainer.Content = _buttonShowDriverInfo;
      var userRow = new StackLayout
             {
               VerticalOptions = LayoutOptions.Center,
               Orientation = StackOrientation.Horizontal,
               Children =
               {
                 _username,
                 _toggleButtonContainer
               }
             };
      // Horizontal padding is re-read from getPaddingX each time the flip signal changes.
      userRow.SetBinding(StackLayout.PaddingProperty,
                         "InvalidateFlipSignal",
                         converter: new GenericFunctionConverter(_ => new Thickness(getPaddingX(), 0)));
      return userRow;
    }
    /// <summary>
    /// Decided once, when the menu is built. Non-developers get a thin rule in this slot instead of
    /// a button. The developer button has an empty automation id and, with no action, navigates
    /// with its name.
    /// </summary>
    View BuildDeveloperButton(string name, string icon, Action action = null)
    {
      return _preferenceService.IsDeveloper()
        ? BuildButton(name, icon, "", action)
        : new Rule(Rule.RuleOrientation.Horizontal, 0.5);
    }

    /// <summary>
    /// Every button created here is recorded in _buttons. The cast and Single require the
    /// MenuButton's content to be a StackLayout holding exactly one Label, and they throw
    /// otherwise.
    /// </summary>
    View BuildButton(string name, string icon, string automationId = "", Action action = null, bool shouldBindText = true)
    {
      var btn = new MenuButton(automationId)
      {
        VerticalOptions = LayoutOptions.CenterAndExpand,
        TextAlignment = TextAlignment.Start,
        Margin = new Thickness(UISizeManager.ScaledX(10), 0),
        HeightRequest = UISizeManager.ScaledY(40),
      };

      // The name is captured, so an entry without an action always navigates to the page key it
      // was built with.
      btn.OnMenuButtonTapped += () =>
                                {
                                  if (action == null)
                                  {
                                    App.SetPage(name);
                                  }
                                  else
                                  {
                                    action();
                                  }
                                };

      if (shouldBindText)
      {
        UIHelper.BindText(btn, name);
      }

      // The entry's label and view, so SetActiveButton can mark it.
      _buttons.Add(Tuple.Create(((StackLayout)btn.Content).Children.OfType<Label>().Single(), (View)btn));

      btn.SetBinding(MenuButton.FontSizeProperty,
                     "InvalidateFlipSignal",
                     BindingMode.OneWay,
                     new GenericFunctionConverter(_ => UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow)));

      // The text colour follows the view model's CurrentPalette, which UpdateColors assigns.
      btn.SetBinding(MenuButton.TextColorProperty, "CurrentPalette.MenuText");

      // Blank icon names get no image binding. Otherwise the day/night converter chooses the file
      // again whenever the palette mode changes.
      if (!string.IsNullOrWhiteSpace(icon))
      {
        btn.SetBinding(MenuButton.ImageNameProperty,
                       "CurrentPalette.Mode",
                       BindingMode.OneWay,
                       new DayNightIconFileNameConverter(() => icon));
      }

      return btn;
    }

    #endregion

    #region Interface

    /// <summary>
    /// Pushing the palette into the view model refreshes the bound text and icon colours. The rest
    /// of the controls are recoloured by hand, and the stored active entry is highlighted again.
    /// </summary>
    void UpdateColors()
    {
      if (!_didLayout) return;

      _viewModel.CurrentPalette = ColorPalette.CurrentPalette;
      BackgroundColor = ColorScheme.MenuBackground;
      SetActiveButton(_activeButton);
      _driverOptions.BackgroundColor = ColorScheme.MenuBackground;

      _logOutButton.TextColor = ColorScheme.MenuText;

      _email.TextColor = ColorScheme.MenuText;
      _emailTitle.TextColor = ColorScheme.MenuText;

      _phoneNumber.TextColor = ColorScheme.MenuText;
      _phoneNumberTitle.TextColor = ColorScheme.MenuText;

      _header.Color = ColorScheme.NavigationBarBackground;
      _username.TextColor = ColorScheme.NavigationBarForeground;
      _buttonShowDriverInfo.TextColor = ColorScheme.NavigationBarForeground;
      _buttonShowMenuItems.TextColor = ColorScheme.NavigationBarForeground;
    }

    /// <summary>
    /// The setter repaints at once, but only after Layout. Before that it just stores the scheme,
    /// which BuildDriverOptions reads for its initial colours.
    /// </summary>
    public IColorScheme ColorScheme
    {
      get { return _colorScheme; }
      set
      {
        _colorScheme = value;
        UpdateColors();
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The map-data entry opens the page built by App.BuildMapDataListPage; the favourites and
    /// recent-places entries both go through ShowPlaces.
    /// </summary>
    void GoToMapDataPage() => App.SetPage(App.BuildMapDataListPage());
    void GotoRecentPlaces() => ShowPlaces(PlacesListType.RecentPlaces);
    void GotoFavourites() => ShowPlaces(PlacesListType.Favourites);

    void ShowPlaces(PlacesListType placesListType) => App.GoToPlaces(placesListType);

    /// <summary>
    /// Hands off to the integrated app and then closes the drawer.
    /// </summary>
    void GoToIntegratedApp(AppInfo appInfo)
    {
      AppIntegrator.GoToIntegratedApp(appInfo);
      App.HideDrawer();
    }

    #endregion

    /// <summary>
    /// Only forwards the locale to the view model, guarded against a missing view model.
    /// </summary>
    public void OnLocaleChanged(LocaleType locale)
    {
      if (_viewModel != null)
        _viewModel.Locale = locale;
    }
  }
}
