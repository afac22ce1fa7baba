/*
 * Looks up device info by a customer id and device id pair.
 */
namespace Zennetia.Navigation.AuthServices
{
    public interface IOTDeviceSearcher
    {
        OTDeviceSearchResult GetDeviceInfo(string OTCustomerId, string OTDeviceId);
    }
}
