/*
 * Applies a typeface from FontCache to Labels when an element attaches and whenever its FontFamily
 * changes. A null or empty family, or a font that cannot be loaded, leaves the current typeface in
 * place.
 */
using System.ComponentModel;
using Android.Content;
using Zennetia.Navigation.Native;
using Zennetia.Navigation.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label),
    typeof(global::Zennetia.Navigation.Renderers.Android.LabelRenderer))]
namespace Zennetia.Navigation.Renderers.Android
{
    public class LabelRenderer : Xamarin.Forms.Platform.Android.LabelRenderer
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Only runs for a non-empty family name, because FontCache.Get would otherwise look up
        /// fonts/.ttf.
        /// </summary>
        void UpdateTypeface()
        {
            if (!string.IsNullOrEmpty(Element.FontFamily))
            {
                FontCache.Get(Element.FontFamily)
                         .IfSome(x => { Control.Typeface = x; });
            }
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            UpdateTypeface();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Other property changes are left to the base renderer.
            if (string.Equals(e.PropertyName, Label.FontFamilyProperty.PropertyName))
            {
                UpdateTypeface();
            }
        }
    }
}
