/*
 * Response listing subscriptions on top of the shared error and timing fields.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Query
{
    public interface ISubscriptionsResponse : IBaseResponse
    {
        ISubscription[] Subscriptions { get; }
    }
}
