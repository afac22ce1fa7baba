/*
 * Paged site search by free text, with a WKT geometry string as well.
 */
namespace Zennetia.Sites.Core.Query
{
    public interface ISitesSearchByText : IBaseSitesSearch
    {
        string GeometryWkt { get; }
        string SearchText { get; }
    }
}
