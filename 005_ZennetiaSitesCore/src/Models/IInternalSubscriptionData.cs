/*
 * Optional customer and user ids plus create and update times for a subscription; every member is
 * nullable.
 */
using System;

namespace Zennetia.Sites.Core.Models
{
    public interface IInternalSubscriptionData
    {
        ulong? CustomerId { get; }
        ulong? UserId { get; }
        DateTime? CreateTime { get; }
        DateTime? UpdateTime { get; }
    }
}
