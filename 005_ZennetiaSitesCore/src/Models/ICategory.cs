/*
 * Read-only category with a numeric id, a name and a type string.
 */
namespace Zennetia.Sites.Core.Models
{
    public interface ICategory
    {
        ulong Id { get; }
        string Name { get; }
        string Type { get; }
    }
}
