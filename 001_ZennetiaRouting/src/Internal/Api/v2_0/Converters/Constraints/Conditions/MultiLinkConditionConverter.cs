/*
 * Handles the MultiLink condition through the basic condition converter, giving its name and a
 * factory returning default(MultiLinkCondition).
 */
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions
{
    public class MultiLinkConditionConverter : BasicConditionConverter<MultiLinkCondition>
    {
        public MultiLinkConditionConverter() : base("MultiLink", () => default(MultiLinkCondition)) { }
    }
}
