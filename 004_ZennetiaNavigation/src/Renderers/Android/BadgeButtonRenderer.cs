using Android.Content;
using Zennetia.Navigation.Views;
using Xamarin.Forms.Platform.Android;

namespace Zennetia.Navigation.Renderers.Android
{
    /// <summary>A badge button: the app's button, on a rounded background with its shadow.</summary>
    public class BadgeButtonRenderer : ButtonRenderer
    {
        public BadgeButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            if (Element is BadgeButton badgeButton) SetBackgroundDrawable(new RoundedBoxDrawable(badgeButton));
        }
    }
}
