/*
 * Maps ISiteResult members onto SiteResult when reading JSON through the interface converter.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class SiteResultConverter : AbstractInterfaceConverter<ISiteResult, SiteResult> 
    {
        public SiteResultConverter() {}
    }
}
