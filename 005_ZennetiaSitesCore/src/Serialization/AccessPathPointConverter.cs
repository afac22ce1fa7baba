/*
 * Maps IAccessPathPoint members onto AccessPathPoint when reading JSON through the shared
 * interface converter.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class AccessPathPointConverter : AbstractInterfaceConverter<IAccessPathPoint, AccessPathPoint > 
    {
        public AccessPathPointConverter() {}
    }
}
