/*
 * Paging values shared by site searches, given as a result limit and offset.
 */
namespace Zennetia.Sites.Core.Query
{
    public interface IBaseSitesSearch
    {
        int Limit { get; }
        int Offset { get; }
    }
}
