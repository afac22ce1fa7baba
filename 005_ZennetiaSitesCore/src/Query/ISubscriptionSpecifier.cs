/*
 * Names a subscription by optional id together with an array of tag ids.
 */
namespace Zennetia.Sites.Core.Query
{
    public interface ISubscriptionSpecifier
    {
        ulong? SubscriptionId { get; }
        ulong[] TagIds { get; }
    }
}
