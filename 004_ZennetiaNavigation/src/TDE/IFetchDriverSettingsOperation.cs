/*
 * Fetches driver settings asynchronously; Cancel stops a fetch in progress.
 */
using Zennetia.Navigation.Types;
using System.Threading.Tasks;

namespace Zennetia.Navigation.TDE {
    public interface IFetchDriverSettingsOperation
    {
        void Cancel ();
        Task<DriversSettings> FetchDriverSettingsAsync();
    }
}
