/*
 * Scope values are explicit, so User, not Driver, is 0 and the default.
 */
namespace Zennetia.Navigation.AuthServices
{
    public enum AuthScopeType { Driver = 1, User = 0, All = 2 }
}
