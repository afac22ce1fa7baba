/*
 * Exposes four read-only strings that identify a customer and a user.
 */
namespace Zennetia.Navigation.Event
{
    public interface IIdentifyUser
    {
        string CustomerUsername { get; }

        string Email { get; }

        string CustomerName { get; }

        string Username { get; }
    }
}
