/*
 * Region-scoped login by token or by credentials, and a raw token fetch for a given scope string.
 */
namespace Zennetia.Navigation.AuthServices
{
    public interface IRevealAuthService
    {
        RevealAuthResult Login(Region region, string token);
        RevealAuthResult Login(Region region, string username, string password);
        string GetToken(Region region, string username, string password, string scope);
    }
}
