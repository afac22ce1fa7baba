/*
 * Returns live traffic data as a string for a latitude, a longitude and a radius.
 */
namespace Zennetia.Navigation.HereApi
{
    public interface IHereApi
    {
        string GetLiveTrafficData(double latitude, double longitude, double radius);
    }
}
