/*
 * Adds to NavSite persistence keyed by int: date-ordered loads with an optional limit, removal of
 * all recent places, and lookups by address or id.
 */
using System.Collections.Generic;
using Zennetia.Navigation.Persistence;

namespace Zennetia.Navigation.Guidance
{
    public interface INavSitePersistence : IPersistence<NavSite, int>
    {
        IEnumerable<NavSite> LoadAllByDate(int limit = 0);

        IEnumerable<PersistedNavSiteViewModel> LoadAllByDateWithAsyncAddresses(int limit = 0);

        void DeleteAllRecentPlaces();

        /// <summary>
        /// Both lookups return a bool and pass the site back through the out parameter.
        /// </summary>
        bool TryFindNavSite(string address, out NavSite navSite);

        bool TryFindNavSite(int id, out NavSite navSite);
    }
}
