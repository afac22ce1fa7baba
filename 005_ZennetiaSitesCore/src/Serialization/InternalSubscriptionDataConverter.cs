/*
 * Maps IInternalSubscriptionData members onto InternalSubscriptionData when reading JSON through
 * the shared interface converter base.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class InternalSubscriptionDataConverter : AbstractInterfaceConverter<IInternalSubscriptionData, InternalSubscriptionData> 
    {
        public InternalSubscriptionDataConverter() {}
    }
}
