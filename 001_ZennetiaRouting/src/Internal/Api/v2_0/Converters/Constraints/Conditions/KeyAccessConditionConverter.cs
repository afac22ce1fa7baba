/*
 * Handles the KeyAccess condition through the basic condition converter, giving its name and a
 * factory that returns default(KeyAccessCondition).
 */
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions
{
    public class KeyAccessConditionConverter : BasicConditionConverter<KeyAccessCondition>
    {
        public KeyAccessConditionConverter() : base("KeyAccess", () => default(KeyAccessCondition)) { }
    }
}
