/*
 * Maps MultiLinkCondition to and from a JSON object that holds only its condition name,
 * "MultiLink".
 */
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions;

public class MultiLinkConditionConverter : BasicConditionConverter<MultiLinkCondition>
{
    public MultiLinkConditionConverter() : base( "MultiLink", () => new() )
    {
    }
}
