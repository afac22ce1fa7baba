/*
 * Response carrying an array of site results on top of the inherited errors, with a HasError
 * check.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Query
{
    public interface ISitesResponse : IBaseResponse
    {
        ISiteResult[] Sites { get; }

        bool HasError();
    }
}
