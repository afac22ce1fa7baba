/*
 * Loads and saves marker categories keyed by customer id.
 */
namespace Zennetia.Navigation.CustomMarkerSearch
{
    public interface IMarkerCategoryPersistence
    {
        MarkerCategories GetMarkerCategories(string customerId);
        void Save(string customerId, MarkerCategories markerCategories);
    }
}
