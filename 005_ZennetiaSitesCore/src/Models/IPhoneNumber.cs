/*
 * Phone entry with type, contact and number, all held as strings.
 */
namespace Zennetia.Sites.Core.Models
{
    public interface IPhoneNumber
    {
        string Type { get; }
        string Contact { get; }
        string Number { get; }
    }
}
