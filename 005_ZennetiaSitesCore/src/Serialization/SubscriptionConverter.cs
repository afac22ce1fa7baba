/*
 * Maps ISubscription members onto Subscription when reading JSON through the shared interface
 * converter.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class SubscriptionConverter : AbstractInterfaceConverter<ISubscription, Subscription> 
    {
        public SubscriptionConverter() {}
    }
}
