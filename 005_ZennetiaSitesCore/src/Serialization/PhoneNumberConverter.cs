/*
 * Maps IPhoneNumber members onto PhoneNumber when reading JSON through the shared interface
 * converter.
 */
using Newtonsoft.Json;
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class PhoneNumberConverter : AbstractInterfaceConverter<IPhoneNumber, PhoneNumber>
    {
        public PhoneNumberConverter() {}
    }
}
