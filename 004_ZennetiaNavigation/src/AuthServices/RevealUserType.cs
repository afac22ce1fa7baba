/*
 * Two Reveal user kinds; Driver is 0 and the default.
 */
namespace Zennetia.Navigation.AuthServices
{
    public enum RevealUserType
    {
        Driver,
        User
    }
}
