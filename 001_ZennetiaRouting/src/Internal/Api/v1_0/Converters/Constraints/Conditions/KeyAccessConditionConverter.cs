/*
 * Maps KeyAccessCondition to and from a JSON object that holds only its condition name,
 * "KeyAccess".
 */
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions;

public class KeyAccessConditionConverter : BasicConditionConverter<KeyAccessCondition>
{
    public KeyAccessConditionConverter() : base( "KeyAccess", () => new() )
    {
    }
}
