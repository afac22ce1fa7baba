/*
 * A user's identity: name, password, token with expiry, an optional external token, a credentials
 * flag and driver settings that can be set.
 */
using LanguageExt;
using Zennetia.Navigation.Login;

namespace Zennetia.Navigation.TDE
{
    public interface IUser
    {
        string UserName { get; }

        string Password { get; }

        string Token { get; }

        Option<ExternalToken> ExternalToken { get; }

        bool HasCredentials { get; }
        System.DateTime TokenExpiry { get; }

        IDriversSettings DriverSettings { get; set; }
    }
}
