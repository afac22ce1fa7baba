/*
 * Maps IAttributeValue members onto AttributeValue when reading JSON through the shared interface
 * converter.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class AttributeValueConverter : AbstractInterfaceConverter<IAttributeValue, AttributeValue > 
    {
        public AttributeValueConverter() {}
    }
}
