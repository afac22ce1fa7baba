/*
 * Read-only tag with a numeric id, a name and an optional global flag.
 */
namespace Zennetia.Sites.Core.Models
{
    public interface ITag
    {
        ulong Id { get; }
        string Name { get; }
        bool? IsGlobal { get; }
    }
}
