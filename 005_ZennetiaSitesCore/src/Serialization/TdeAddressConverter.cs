/*
 * Maps IAddress members onto TdeAddress when reading JSON through the interface converter.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class TdeAddressConverter : AbstractInterfaceConverter<IAddress, TdeAddress> 
    {
        public TdeAddressConverter() {}
    }
}
