/*
 * Searches by a customer location ID and returns one result object.
 */
namespace Zennetia.Navigation.CustomerLocationSearch
{
    public interface ICustomLocationSearcher
    {
        CustomLocationSearchResult Search(string customerLocationID);
    }
}
