/*
 * A startable service with a settable interval, plus the same device lookup that IOTDeviceSearcher
 * declares.
 */
using System;

namespace Zennetia.Navigation.AuthServices
{
    public interface IOTLicenseService
    {
        void SetInterval(TimeSpan interval);
        void Start();
        void Stop();
        OTDeviceSearchResult GetDeviceInfo(string OTCustomerId, string OTDeviceId);
        bool IsStarted();
    }
}
