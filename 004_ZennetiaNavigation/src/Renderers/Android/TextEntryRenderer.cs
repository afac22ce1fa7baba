/*
 * Sets up the native text field for TextEntry when it attaches: font size in dip, colors, a fixed
 * SourceSansPro-Regular typeface, hint color, bottom gravity, content description, suggestions,
 * and the IME action. Later it keeps colors, size and border in sync with property changes. Draw
 * adds an optional outline. ChangeImeOption toggles the full-screen extract UI flag at attach time
 * and whenever the entry raises OnImeNeedExtraUiPropertyChanged. Every keyboard editor action is
 * forwarded to entry.OnAction.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Zennetia.Navigation.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TextEntry), typeof(global::Zennetia.Navigation.Renderers.Android.TextEntryRenderer))]

namespace Zennetia.Navigation.Renderers.Android
{
    public class TextEntryRenderer : EntryRenderer
    {
        public TextEntryRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;

            var entry = (TextEntry) Element;

            // Any editor action, whatever its type, calls OnAction.
            Control.EditorAction += (sender, ea) => { entry.OnAction(); };

            Control.SetTextSize(global::Android.Util.ComplexUnitType.Dip, (float) entry.FontSize);
            Control.SetBackgroundColor(Element.BackgroundColor.ToAndroid());

            Control.SetTextColor(Element.TextColor.ToAndroid());
            // The entry's FontFamily is not used here. The typeface is always
            // SourceSansPro-Regular when that asset loads.
            FontCache.Get("SourceSansPro-Regular")
                .IfSome(x => { Control.Typeface = x; });

            Control.SetHintTextColor(entry.PlaceholderColor.ToAndroid());
            Control.Gravity = GravityFlags.Bottom;
            if (!string.IsNullOrEmpty(Element.StyleId))
            {
                Control.ContentDescription = entry.StyleId;
            }

            // Replaces the whole InputType. Password entries are excluded, so they keep the input
            // type the base renderer set.
            if (entry.ForceNoSuggestions && !entry.IsPassword)
            {
                Control.InputType = global::Android.Text.InputTypes.TextFlagNoSuggestions
                                    | global::Android.Text.InputTypes.TextVariationVisiblePassword;
            }

            // Any other Action value leaves ImeOptions as the base renderer set them.
            switch (entry.Action)
            {
                case TextEntry.ActionButton.Go:
                    Control.ImeOptions = global::Android.Views.InputMethods.ImeAction.Go;
                    break;
                case TextEntry.ActionButton.Next:
                    Control.ImeOptions = global::Android.Views.InputMethods.ImeAction.Next;
                    break;
                case TextEntry.ActionButton.Done:
                    Control.ImeOptions = global::Android.Views.InputMethods.ImeAction.Done;
                    break;
            }

            // Must come after the switch, because assigning ImeOptions there overwrites every
            // flag. ChangeImeOption then adds or clears FlagNoExtractUi on top of the chosen
            // action.
            ChangeImeOption(entry);

            entry.OnImeNeedExtraUiPropertyChanged += ChangeImeOption;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var entry = (TextEntry) Element;

            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                Control.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
            }
            else if (e.PropertyName == Entry.TextColorProperty.PropertyName)
            {
                Control.SetTextColor(Element.TextColor.ToAndroid());
                Invalidate();
            }
            else if (e.PropertyName == TextEntry.PlaceholderColorProperty.PropertyName)
            {
                Control.SetHintTextColor(entry.PlaceholderColor.ToAndroid());
            }
            else if (e.PropertyName == TextEntry.FontSizeProperty.PropertyName)
            {
                Control.SetTextSize(global::Android.Util.ComplexUnitType.Dip, (float) entry.FontSize);
            }
            else if (e.PropertyName == TextEntry.HasBorderProperty.PropertyName)
            {
                // Invalidate makes Draw run again, adding or dropping the outline.
                Invalidate();
            }
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            if (((TextEntry) Element).HasBorder)
            {
                // Forms Color.Default has -1 in every component, so a default text color draws no
                // border.
                if (Element.TextColor.G >= 0
                    && Element.TextColor.R >= 0 && Element.TextColor.B >= 0 && Element.TextColor.A >= 0)
                {
                    // The outline uses the text color at 54% of its alpha.
                    var paint = new Paint {Color = Element.TextColor.MultiplyAlpha(0.54).ToAndroid()};
                    paint.SetStyle(Paint.Style.Stroke);
                    // The outline rectangle sits 1 px inside the view's edges, with 2 px rounded
                    // corners.
                    canvas.DrawRoundRect(new RectF(1, 1, Width - 2, Height - 2), 2, 2, paint);
                }
            }
        }

        private void ChangeImeOption(TextEntry entry)
        {
            // The event can be raised when no native control exists, and then it is ignored.
            if (Control != null)
            {
                if (entry.ImeNeedExtraUi)
                {
                    // Clearing FlagNoExtractUi lets the keyboard show its full-screen editing
                    // view. Setting the flag, as below, suppresses that view.
                    Control.ImeOptions &= ~global::Android.Views.InputMethods.ImeAction.FlagNoExtractUi;
                }
                else
                {
                    Control.ImeOptions |= global::Android.Views.InputMethods.ImeAction.FlagNoExtractUi;
                }
            }
        }
    }
}
