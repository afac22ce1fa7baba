/*
 * Names how a search is made: none, by query, POI type, or marker categories.
 */
namespace Zennetia.Navigation.ViewModels
{
    public enum SearchMethod
    {
        None,
        SearchByQuery,
        SearchByPoiType,
        SearchByMarkerCategory,
        SearchAllMarkerCategories
    }
}
