/*
 * Maps CustomRoutingAccessKeyCondition to and from a JSON object that holds only its condition
 * name, "CustomRoutingAccessKey".
 */
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions;

public class CustomRoutingAccessKeyConditionConverter : BasicConditionConverter<CustomRoutingAccessKeyCondition>
{
    public CustomRoutingAccessKeyConditionConverter()
        : base( "CustomRoutingAccessKey", () => new() )
    {
    }
}
