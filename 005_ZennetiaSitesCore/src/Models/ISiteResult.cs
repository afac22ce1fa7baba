/*
 * Pairs one site's data with a dictionary of named qualifier values.
 */
using System.Collections.Generic;

namespace Zennetia.Sites.Core.Models
{
    public interface ISiteResult
    {
        IDictionary<string, object> Qualifier { get; }
        ISiteData Site { get; }
    }
}
