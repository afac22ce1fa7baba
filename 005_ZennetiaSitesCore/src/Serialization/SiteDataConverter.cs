/*
 * Maps ISiteData members onto SiteData when reading JSON through the interface converter.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class SiteDataConverter : AbstractInterfaceConverter<ISiteData, SiteData> 
    {
        public SiteDataConverter() {}
    }
}
