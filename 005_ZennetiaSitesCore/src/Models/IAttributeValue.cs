/*
 * Pairs an attribute definition with its value, held as a string, under its own id.
 */
namespace Zennetia.Sites.Core.Models
{
    public interface IAttributeValue
    {
        IAttribute Attribute { get; }
        string Value { get; }
        ulong Id { get; }
    }
}
