/*
 * Maps IInternalSiteData members onto InternalSiteData when reading JSON through the shared
 * interface converter.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class InternalSiteDataConverter : AbstractInterfaceConverter<IInternalSiteData, InternalSiteData > 
    {
        public InternalSiteDataConverter() {}
    }
}
