/*
 * Lists setting categories; routing_vehicle is the sole member.
 */
namespace Zennetia.Navigation.VehicleSettings.Event
{
    public enum SettingCategory
    {
        routing_vehicle
    }
}
