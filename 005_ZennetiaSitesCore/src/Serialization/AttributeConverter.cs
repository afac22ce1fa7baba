using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    /// <summary>
    /// Reads IAttribute members as concrete Attribute objects.
    /// </summary>
    internal class AttributeConverter : AbstractInterfaceConverter<IAttribute, Models.Attribute>
    {
        public AttributeConverter() {}
    }
}
