/*
 * One error message, optionally tied to the id of the entity it concerns.
 */
namespace Zennetia.Sites.Core.Query
{
    public interface ISitesError
    {
        ulong? EntityId { get; }
        string ErrorMessage { get; }
    }
}
