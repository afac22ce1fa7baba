/*
 * Installs any pending data through one parameterless call.
 */
using Zennetia.Navigation.Util.Compatibility;

namespace Zennetia.Navigation.Helpers.Data
{
    public interface IDataInstaller
    {
        void InstallPendingData();
    }
}
