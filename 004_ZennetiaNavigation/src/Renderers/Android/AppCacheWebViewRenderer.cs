/*
 * Configures the native Android WebView behind AppCacheWebView when an element attaches: DOM
 * storage and the app cache are turned on, file access is turned off, and the default cache mode
 * is used.
 */
using Android.Content;
using Android.Webkit;
using Zennetia.Navigation.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Zennetia.Navigation.Views.AppCacheWebView;

[assembly: ExportRenderer(typeof(WebView), typeof(global::Zennetia.Navigation.Renderers.Android.AppCacheWebViewRenderer))]

namespace Zennetia.Navigation.Renderers.Android
{
    public class AppCacheWebViewRenderer : WebViewRenderer
    {
        public AppCacheWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // Control or its Settings can be null during element changes. In that case nothing is
            // configured.
            if (Control != null && Control.Settings != null)
            {
                Control.Settings.MinimumFontSize = 1;
                Control.Settings.DomStorageEnabled = true;
                Control.Settings.AllowFileAccess = false;
                Control.Settings.SetAppCacheEnabled(true);
                Control.Settings.CacheMode = CacheModes.Default;

                if (e.NewElement != null)
                {
                    var webView = e.NewElement as WebView;
                    if (webView != null)
                    {
                        // The cache directory is the element's DevicePlatform resource path plus
                        // "/webcache". It is set only when the new element really is an
                        // AppCacheWebView.
                        Control.Settings.SetAppCachePath($"{webView.DevicePlatform.ResourcePath()}/webcache");
                    }
                }
            }
        }
    }
}
