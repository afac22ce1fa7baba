/*
 * Base for site requests, letting the caller pick an optional site model type.
 */
namespace Zennetia.Sites.Core.Query
{
    public interface IBaseSitesRequest
    {
        SiteModelType? SiteModel { get; }
    }
}
