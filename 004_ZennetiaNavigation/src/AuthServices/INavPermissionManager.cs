/*
 * Decides from a Reveal user profile whether navigation may be used.
 */
namespace Zennetia.Navigation.AuthServices
{
    public interface INavPermissionManager
    {
        bool IsAllowedToUseNav(RevealUserProfile userProfile);
    }
}
