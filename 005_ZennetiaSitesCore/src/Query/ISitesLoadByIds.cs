namespace Zennetia.Sites.Core.Query
{
    /// <summary>
    /// Loads sites directly by their ids rather than by searching.
    /// </summary>
    public interface ISitesLoadByIds : IBaseSitesRequest
    {
        /// <summary>
        /// Specifies which Sites to retrieve
        /// </summary>
        ulong[] SiteIds { get; }
    }
}
