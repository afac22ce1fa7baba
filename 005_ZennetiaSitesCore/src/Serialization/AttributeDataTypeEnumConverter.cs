/*
 * Enum converter for attribute data types that supplies Singleline as its default value.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class AttributeDataTypeEnumConverter : AbstractEnumConverter<AttributeDataType>
    {
        protected override AttributeDataType DefaultValue { get { return AttributeDataType.Singleline; } }
    }
}
