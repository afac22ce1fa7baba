namespace Zennetia.Sites.Core.Query.SitesIntersectionService
{
    /// <summary>
    /// Points with errors are left out of the results, so look for their errors instead.
    /// </summary>
    public interface IGetSitesByPointsResponse : IBaseResponse
    {
        /// <summary>
        /// Points will be dropped if there are errors on the points
        /// </summary>
        ISitesByPointId[] SitesByPointIds { get; }
    }
}
