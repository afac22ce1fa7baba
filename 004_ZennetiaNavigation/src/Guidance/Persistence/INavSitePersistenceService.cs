/*
 * Handles a GetAllPersistedNavSitesEvent through a single void method.
 */
using Zennetia.Navigation.Guidance.Events;

namespace Zennetia.Navigation.Guidance.Persistence
{
    public interface INavSitePersistenceService
    {
        void HandleGetAllPersistedNavSites(GetAllPersistedNavSitesEvent e);
    }
}
