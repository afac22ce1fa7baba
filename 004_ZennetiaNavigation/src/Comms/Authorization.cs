using System;
using Zennetia.Navigation.Comm.Headers;
using Zennetia.Navigation.Comms.Headers;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// The token a server's requests carry (as a bearer header) and when it expires.
    /// </summary>
    public class Authorization
    {
        public Authorization(string token, DateTime expiry)
        {
            Token = token;
            Expiry = expiry;
        }

        public string Token { get; }

        public DateTime Expiry { get; }

        public bool IsExpired => Expiry != default(DateTime) && Expiry <= DateTime.UtcNow;

        public Header Header => new AuthenticationBearerHeader(Token);
    }
}
