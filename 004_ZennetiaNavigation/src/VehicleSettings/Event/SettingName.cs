/*
 * Names the five vehicle settings: type, height, length, width and gross weight.
 */
namespace Zennetia.Navigation.VehicleSettings.Event
{
    public enum SettingName
    {
        VehicleType,
        Height,
        Length,
        Width,
        GrossWeight
    }
}
