/*
 * Read-only subscription with id, name, color and icon strings, an optional default-active flag,
 * tags and internal owner and time data.
 */
namespace Zennetia.Sites.Core.Models
{
    public interface ISubscription
    {
        ulong Id { get; }
        string Name { get; }
        string Color { get; }
        string Icon { get; }
        bool? DefaultToActive { get; }
        ITag[] Tags { get; }
        IInternalSubscriptionData InternalData { get; }
    }
}
