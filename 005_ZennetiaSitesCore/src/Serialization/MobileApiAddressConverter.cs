/*
 * Maps IAddress members onto MobileApiAddress when reading JSON through the shared interface
 * converter.
 */
using Newtonsoft.Json;
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class MobileApiAddressConverter : AbstractInterfaceConverter<IAddress, MobileApiAddress > 
    {
        public MobileApiAddressConverter() {}
    }
}
