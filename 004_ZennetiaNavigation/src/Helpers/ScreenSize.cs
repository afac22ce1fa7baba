/*
 * Screen size classes; Large is zero, so it is the default.
 */
namespace Zennetia.Navigation.Helpers
{
    public enum ScreenSize
    {
        Large,
        Small,
        VerySmall
    }
}
