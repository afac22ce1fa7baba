/*
 * Builds a themed toast banner: an optional glyph icon, an auto-fitting message label and an
 * optional action button, laid out in a horizontal stack inside a rounded frame. The colors are
 * bound to paths under CurrentPalette, so they take their values from whatever BindingContext the
 * view receives.
 */
using System;

using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Types;

using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
  public class ToastView : ContentView {
    readonly Frame _frame;
    readonly Label _toastIcon;
    readonly AutoFitLabel _toastLabel;
    readonly Button _toastButton;

    #region Public Constructors
    public ToastView(ToastType toastType, string labelText, string buttonText = null, EventHandler eventHandler = null) {
      // Frame
      HorizontalOptions = LayoutOptions.CenterAndExpand;

      // Stack Layout
      var stack = new StackLayout {
        Orientation = StackOrientation.Horizontal,
        HorizontalOptions = LayoutOptions.CenterAndExpand,
        VerticalOptions = LayoutOptions.CenterAndExpand
      };

      // Toast Icon
      var glyph = GetGlyph(toastType);
      if (glyph != null) {
        _toastIcon = new Label {
          Text = glyph.Glyph.ToString(),
          FontFamily = BadgeButton.GetFontName(glyph),
          FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Small, true),
          WidthRequest = UISizeManager.ScaledX(12),
          VerticalOptions = LayoutOptions.Center,
          HorizontalOptions = LayoutOptions.End
        };
        // The icon binds to the same palette entry as the message, so both always share one text
        // color.
        _toastIcon.SetBinding(Label.TextColorProperty, "CurrentPalette.ToastText");
        stack.Children.Add(_toastIcon);
      }

      // Toast Text
      _toastLabel = new AutoFitLabel { 
        Text = labelText, 
        FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Small, true), 
        HorizontalOptions = LayoutOptions.Start, 
        VerticalOptions = LayoutOptions.Center 
      };
      _toastLabel.SetBinding(Label.TextColorProperty, "CurrentPalette.ToastText");
      stack.Children.Add(_toastLabel);

      // Toast Button
      if (!String.IsNullOrWhiteSpace(buttonText) && eventHandler != null) {
        _toastButton = new Button {
          Text = buttonText,
          FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Small, true),
          VerticalOptions = LayoutOptions.Center,
          HorizontalOptions = LayoutOptions.Center
        };
        // The handler is attached directly to the button's Clicked event and is never detached
        // here.
        _toastButton.Clicked += eventHandler;
        stack.Children.Add(_toastButton);
      }
      
      _frame = new Frame {
        CornerRadius = 5,
        Padding = 12,
        HasShadow = false,
        Content = stack
      };
      // The background color is bound on the frame, not on this view.
      _frame.SetBinding(BackgroundColorProperty, "CurrentPalette.ToastBackground");
      Content = _frame;
    }
    #endregion

    /// <summary>
    /// Only success gets the tick. Error, warning and any other value all fall back to the
    /// exclamation circle.
    /// </summary>
    BadgeButton.BadgeButtonGlyph GetGlyph(ToastType toastType) {
      switch (toastType) {
        case ToastType.success: return BadgeButton.Tick;
        case ToastType.error: return BadgeButton.ExclamationCircle;
        case ToastType.warning: return BadgeButton.ExclamationCircle;
        default: return BadgeButton.ExclamationCircle;
      }
    }
  }
}
