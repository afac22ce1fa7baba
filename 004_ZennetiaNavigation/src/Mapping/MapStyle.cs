/*
 * Map style names for day, night and satellite display, held as string constants.
 */
namespace Zennetia.Navigation.Mapping
{
    public static class MapStyle
    {
        public const string NavigationDayMode = "navigation";
        public const string NavigationNightMode = "navigation-night";
        public const string NavigationSatelliteMode = "satellite";
    }
}
