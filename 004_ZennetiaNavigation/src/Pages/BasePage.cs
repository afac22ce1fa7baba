/*
 * Base for the app's pages, which stacks a status-bar strip, an optional navigation bar and a
 * content slot. The layout is a three-row Grid (auto, auto, star) inside an AbsoluteLayout, so
 * toasts and full-screen views can be overlaid on top of it. Subclasses supply the bar by
 * overriding CreateNavigationBar, which runs inside the base constructor, and fill the slot
 * through SetContent. Appearing repaints colors from the current palette, and size changes reapply
 * safe-area padding and the status-bar height.
 */
using System;
using System.Threading.Tasks;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Pages
{
    /// <summary>
    /// Base page that all other pages subclass. It stacks a device status bar background, an optional
    /// <see cref="NavigationBar" /> created by <see cref="CreateNavigationBar" /> and a content view
    /// that subclasses fill through <see cref="SetContent" />.
    /// </summary>
    public class BasePage : ContentPage, IDisposable
    {
        protected NavigationBar _navigationBar;
        protected BoxView _deviceStatusBarBackground;
        protected ContentView _content;
        AbsoluteLayout _absoluteLayout;
        /// <summary>
        /// When set, UpdateColors leaves both the navigation bar and the status-bar content style
        /// alone.
        /// </summary>
        bool _isStatusBarTransparent;

        public virtual void OnPageLoaded()
        {

        }

        /// <summary>
        /// Returns false here; an override that handles back navigation itself returns true.
        /// </summary>
        public virtual bool GoBack()
        {
            return false;
        }

        public BadgeButton BackButton
        {
            get
            {
                // Meaningful only for pages whose CreateNavigationBar returns a bar.
                return _navigationBar.BackButton;
            }
        }

        public BasePage() : this("")
        {
        }

        public BasePage(bool isStatusBarTransparent) : this("", isStatusBarTransparent)
        {
        }

        public Action OnClose = new Action(() => { });

        public BasePage(string title, bool isStatusBarTransparent = false)
        {
            this.BindText(title);
            NavigationPage.SetHasNavigationBar(this, false);

            _deviceStatusBarBackground = new BoxView()
            {
                VerticalOptions = LayoutOptions.Start
            };

            if (isStatusBarTransparent)
            {
                _isStatusBarTransparent = isStatusBarTransparent;
                _deviceStatusBarBackground.BackgroundColor = Xamarin.Forms.Color.Transparent;
            }
            else
            {
                // Resolved against whatever BindingContext the subclass sets later, so the strip
                // color follows the palette object it exposes.
                _deviceStatusBarBackground.SetBinding(BackgroundColorProperty, "CurrentPalette.DeviceStatusBarbackgroundColor");
            }

            _content = new ContentView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // A virtual call from the constructor: overrides run before their own class's
            // constructor body and field assignments.
            _navigationBar = CreateNavigationBar();

            if (_navigationBar != null)
                _navigationBar.VerticalOptions = LayoutOptions.Fill;

            _absoluteLayout = new AbsoluteLayout();

            var contentLayout = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Row 0 holds the status-bar strip, row 1 the navigation bar (both sized to content)
            // and row 2 the content, which takes the remaining height.
            var grid = new Grid
            {
                Padding = 0,
                Margin = new Thickness(0),
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = new RowDefinitionCollection {
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Star) },
                },
                ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                }
            };
            grid.Children.Add(_deviceStatusBarBackground, 0, 0);
            grid.Children.Add(_content, 0, 2);

            if (_navigationBar != null)
                grid.Children.Add(_navigationBar, 0, 1);

            // Proportional size (1, 1) makes the grid fill the whole AbsoluteLayout and leaves
            // room for overlays above it.
            _absoluteLayout.Children.Add(grid, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.SizeProportional);

            SizeChanged += OnSizeChanged;

            Content = _absoluteLayout;
        }

        #region Public Methods

        public void ShowToast(ToastType toastType, string message, int duration = 3)
        {
            var pad = UIHelper.SafeAreaInsets;
            var toast = new ToastView(toastType, message);
            toast.Padding = new Thickness(0, pad.Bottom + 10);
            toast.Opacity = 0;
            toast.AutomationId = "Basepage.ToastMessage";
            // X stays at 0 and Y is proportional 1, so the toast sits at the bottom. It spans the
            // full width with automatic height, padded by the bottom safe-area inset plus 10.
            _absoluteLayout.Children.Add(toast, new Rectangle(0, 1, 1, AbsoluteLayout.AutoSize),
                AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);
            toast.FadeTo(1, 500);
            // Captured from the caller's context, so ShowToast must be called on the UI thread.
            // With the default duration of 3 the dismissal starts after 3000 ms.
            var uiThreadScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            Task.Delay(duration * 1000).ContinueWith(t => DismissToast(toast, uiThreadScheduler), uiThreadScheduler);
        }

        public void DismissToast(ToastView toast, TaskScheduler uiThreadScheduler)
        {
            // Fades the toast's Content over 500 ms and then removes the toast itself, on the UI
            // scheduler. Clearing the local variable only drops this closure's reference.
            toast.Content.FadeTo(0, 500).ContinueWith(
                parentTask =>
                {
                    _absoluteLayout.Children.Remove(toast);
                    toast = null;
                }, uiThreadScheduler);
        }

        public virtual void Dispose()
        {
        }

        protected virtual NavigationBar CreateNavigationBar()
        {
            return null;
        }

        #endregion

        #region Page Overrides

        /// <summary>
        /// Colors are refreshed on every appearance, so a palette change made while the page was
        /// hidden shows up when it returns.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            UpdateColors(ColorPalette.CurrentPalette);
        }

        public virtual void UpdateColors(IColorScheme palette)
        {
            if (!_isStatusBarTransparent)
            {
                if (_navigationBar != null)
                    _navigationBar.UpdateColors(palette);

                UpdateStatusBarColor();
            }
        }

        public virtual void OnLocaleChanged(LocaleType locale)
        {
            // Pages whose BindingContext is not a BaseViewModel ignore locale changes.
            if (BindingContext is BaseViewModel) ((BaseViewModel)BindingContext).Locale = locale;
        }

        private void UpdateStatusBarColor()
        {
            // Day mode uses light status-bar content and every other mode uses dark content.
            if (ColorPalette.CurrentMode == NightMode.Day)
            {
                Zennetia.Navigation.Platform.SetStatusBarContentToLight();
            }
            else
            {
                Zennetia.Navigation.Platform.SetStatusBarContentToDark();
            }
        }

        protected void SetContent(View view, bool needFullScreen = false)
        {
            // A full-screen view is added over the grid, covering the status bar and navigation
            // bar, and each call adds another child. The normal path replaces the single content
            // slot.
            if (needFullScreen)
            {
                _absoluteLayout.Children.Add(view, new Rectangle(0, 0, 1, 1),
                    AbsoluteLayoutFlags.SizeProportional);
            }
            else
            {
                _content.Content = view;
            }
        }

        protected ContentView ContentView
        {
            get { return _content; }
            private set { _content = value; }
        }

        protected Task DisplayAlert(string title, string message, string cancel)
        {
            // The title, message and button text are all passed through Platform.Translate first,
            // so callers pass keys rather than display text.
            return base.DisplayAlert(Zennetia.Navigation.Platform.Translate(title), Zennetia.Navigation.Platform.Translate(message), Zennetia.Navigation.Platform.Translate(cancel));
        }

        protected virtual void OnSizeChanged(object sender, EventArgs e)
        {
            var pad = UIHelper.SafeAreaInsets;

            // Top padding stays zero because the status-bar row already takes the top of the
            // screen.
            _content.Padding = new Thickness(pad.Left, 0, pad.Right, pad.Bottom);

            _deviceStatusBarBackground.HeightRequest = UIHelper.StatusBarHeight;
        }

        #endregion
    }
}
