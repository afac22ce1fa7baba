/*
 * Reports whether the package that BelbemexHOSListener binds to is installed, delegating the check
 * to the injected IIntent.
 */
using Zennetia.Navigation.AppRequests;

namespace Zennetia.Navigation.Belbemex
{
    public class BelbemexServiceInfo
    {
        public const string ACTION_BELBEMEX_XRS_API = "com.allera.ignition.communicator.getData";
        public const string PACKAGE_BELBEMEX_XRS_API = "com.allera.ignition";

        private readonly IIntent _intent;

        public BelbemexServiceInfo(IIntent intent)
        {
            _intent = intent;
        }

        public bool IsInstalled()
        {
            return _intent.IsInstalled(PACKAGE_BELBEMEX_XRS_API);
        }
    }
}
