/*
 * Maps ISubscriptionSpecifier members onto SubscriptionSpecifier when reading JSON through the
 * shared interface converter.
 */
using Zennetia.Sites.Core.Query;

namespace Zennetia.Sites.Core.Serialization
{
    internal class SubscriptionSpecifierConverter : AbstractInterfaceConverter<ISubscriptionSpecifier, SubscriptionSpecifier> 
    {
        public SubscriptionSpecifierConverter() {}
    }
}
