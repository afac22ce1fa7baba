/*
 * Swaps the default native control of Button and StarButton for a NativeAndroidButton built from
 * the Forms element's text, font, colors, size and alignment. BadgeButton is mapped to a different
 * renderer. OnElementChanged builds a new native button for each new element.
 * OnElementPropertyChanged pushes a few later changes onto it. GetGravity turns Forms layout
 * options into Android gravity flags. Typefaces come from the shared FontCache, so each font file
 * is loaded once.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Native;
using Zennetia.Navigation.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Button = Xamarin.Forms.Button;
using Color = Xamarin.Forms.Color;
using Orientation = Android.Widget.Orientation;
using View = Xamarin.Forms.View;

[assembly: ExportRenderer(typeof(Button),
    typeof(global::Zennetia.Navigation.Renderers.Android.ButtonRenderer))]

[assembly: ExportRenderer(typeof(StarButton),
    typeof(global::Zennetia.Navigation.Renderers.Android.ButtonRenderer))]

[assembly: ExportRenderer(typeof(BadgeButton),
    typeof(global::Zennetia.Navigation.Renderers.Android.BadgeButtonRenderer))]
namespace Zennetia.Navigation.Renderers.Android
{
    public class ButtonRenderer : Xamarin.Forms.Platform.Android.ButtonRenderer
    {
        /// <summary>
        /// Null until OnElementChanged runs with a non-null element. OnElementPropertyChanged uses
        /// that to skip updates.
        /// </summary>
        NativeAndroidButton _button;

        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;

            // Applies the typeface to the default Control before it is replaced. If the font is
            // missing, the typeface is left as it is.
            if (Element.FontFamily != null)
            {
                FontCache.Get(Element.FontFamily)
                         .IfSome(x => { Control.Typeface = x; });
            }
            
            Control.Focusable = false;

            _button = new NativeAndroidButton(Context)
            {
                ContentDescription = Element.StyleId,
                Text = Element.Text,
                TextSize = (float) Element.FontSize,
                Gravity = GetGravity(Element),
                Focusable = false
            };
            _button.SetAllCaps(false);
            _button.SetPadding(0, 0, 0, 0);
            if (Element.FontFamily != null)
            {
                // Gives the new button and the current Control the same cached typeface.
                FontCache.Get(Element.FontFamily)
                         .IfSome(x => { _button.Typeface = Control.Typeface = x; });
            }

            
            _button.SetDefaultTextColor(Element.TextColor.ToAndroid());
            _button.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
            

            // Request sizes are in device-independent units, so they are scaled to pixels. For
            // example, a WidthRequest of 50 at density 2 gives 100 px. An unset request of -1
            // comes out negative, and the size is then left to layout.
            int width = (int) (Element.WidthRequest * UIHelper.DisplayDensity);
            int height = (int) (Element.HeightRequest * UIHelper.DisplayDensity);

            if (width > 0) _button.SetWidth(width);
            if (height > 0) _button.SetHeight(height);

            // Raises the Forms click on tap, which runs the bound Command with CommandParameter
            // and fires any Clicked handlers.
            _button.Click += (s, args) =>
            {
                ((IButtonController) Element).SendClicked();
            };

            // From here on, Control refers to the NativeAndroidButton.
            SetNativeControl(_button);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (_button == null) return;
            switch (e.PropertyName)
            {
                case nameof(Element.StyleId):
                    _button.ContentDescription = Element.StyleId;
                    break;
                case nameof(Element.TextColor):
                    _button.SetDefaultTextColor(Element.TextColor.ToAndroid());
                    break;
                // Size and border changes only reapply the background color. Text and font changes
                // are not forwarded.
                case nameof(Width):
                case nameof(Height):
                case nameof(Element.BorderRadius):
                case nameof(Element.BorderWidth):
                case nameof(Element.BorderColor):
                    _button.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
                    break;
            }
        }

        /// <summary>
        /// Starts from CenterVertical and adds one horizontal flag and one vertical flag. For
        /// example, horizontal Start with vertical End gives CenterVertical|Left|Bottom.
        /// </summary>
        public static GravityFlags GetGravity(View element)
        {
            var gravity = GravityFlags.CenterVertical;

            if (element.HorizontalOptions.Alignment == global::Xamarin.Forms.LayoutAlignment.Start)
            {
                gravity |= GravityFlags.Left;
            }
            else if (element.HorizontalOptions.Alignment == global::Xamarin.Forms.LayoutAlignment.End)
            {
                gravity |= GravityFlags.Right;
            }
            else
            {
                // Center and Fill both fall through to horizontal centering.
                gravity |= GravityFlags.CenterHorizontal;
            }

            if (element.VerticalOptions.Alignment == global::Xamarin.Forms.LayoutAlignment.Start)
            {
                gravity |= GravityFlags.Top;
            }
            else if (element.VerticalOptions.Alignment == global::Xamarin.Forms.LayoutAlignment.End)
            {
                gravity |= GravityFlags.Bottom;
            }
            else
            {
                // Center and Fill both add FillVertical on top of the initial CenterVertical.
                gravity |= GravityFlags.FillVertical;
            }

            return gravity;
        }
    }
}
