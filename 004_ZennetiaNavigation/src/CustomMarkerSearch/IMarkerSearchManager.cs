/*
 * Disposable manager that gets or refreshes a customer's marker categories and starts marker
 * searches; the search calls return nothing, so no result comes back from them.
 */
using System;
using Zennetia.Navigation.NavMon.CommsRequests;

namespace Zennetia.Navigation.CustomMarkerSearch
{
    public interface IMarkerSearchManager : IDisposable
    {
        MarkerCategories GetMarkerCategories(string customerId);

        void RefreshMarkerCategories(string customerId);

        void SearchMarkersByCategory(MarkerSearchByCategoryData data);

        void SearchMarkers(MarkersSearchRequestParameters data);
    }
}
