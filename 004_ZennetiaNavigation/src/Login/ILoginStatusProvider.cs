/*
 * Reports login status, and defines ExternalTokenType, in which None is zero.
 */
namespace Zennetia.Navigation.Login
{
    public enum ExternalTokenType
    {
        None,
        VZCSMB
    }
    
    public interface ILoginStatusProvider
    {
        bool IsLoggedIn { get; }
    }
}
