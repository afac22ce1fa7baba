using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    /// <summary>A web view whose pages are cached in the app's folder of the device it runs on.</summary>
    public class AppCacheWebView : WebView
    {
        public IPlatform DevicePlatform { get; set; }
    }
}
