/*
 * Read-only site attribute definition: numeric id, name, optional data type and global flag.
 */
namespace Zennetia.Sites.Core.Models
{
    public interface IAttribute
    {
        ulong Id { get; }
        string Name { get; }
        AttributeDataType? DataType { get; }
        bool? IsGlobal { get; }
    }
}
