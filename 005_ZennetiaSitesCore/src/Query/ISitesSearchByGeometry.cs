/*
 * Paged site search bounded by a geometry given as a WKT string.
 */
namespace Zennetia.Sites.Core.Query
{
    public interface ISitesSearchByGeometry : IBaseSitesSearch
    {
        string GeometryWkt { get; }
    }
}
