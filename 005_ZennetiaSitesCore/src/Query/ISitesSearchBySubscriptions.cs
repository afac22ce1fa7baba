namespace Zennetia.Sites.Core.Query
{
    /// <summary>
    /// A search for the sites of the subscriptions the request names, with no other criteria.
    /// </summary>
    public interface ISitesSearchBySubscriptions : IBaseSitesSearch
    {
    }
}
