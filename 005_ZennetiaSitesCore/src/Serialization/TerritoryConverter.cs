/*
 * Maps ITerritory members onto Territory when reading JSON through the interface converter.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class TerritoryConverter : AbstractInterfaceConverter<ITerritory, Territory > 
    {
        public TerritoryConverter() {}
    }
}
