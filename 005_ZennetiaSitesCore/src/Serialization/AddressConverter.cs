/*
 * Maps IAddress members onto Address when reading JSON through the shared interface converter.
 */
using Newtonsoft.Json;
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class AddressConverter : AbstractInterfaceConverter<IAddress, Address> 
    {
        public AddressConverter() {}
    }
}
