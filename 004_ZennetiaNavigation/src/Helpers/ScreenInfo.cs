/*
 * Adapts the static orientation and screen-size helpers to IScreenInfo; each property reads the
 * helper again on every access.
 */
using Zennetia.Navigation.NavigationDisplay;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
    public class ScreenInfo : IScreenInfo
    {
        public ScreenInfo() {}

        public bool IsLandscape => UIHelper.IsLandscape;
        public bool IsPortrait => UIHelper.IsPortrait;
        public bool IsSmallScreen => UISizeManager.IsSmallScreen;
    }
}
