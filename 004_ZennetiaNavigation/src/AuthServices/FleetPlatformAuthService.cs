using System;
using System.Threading.Tasks;
using Zennetia.Navigation.Comms;

namespace Zennetia.Navigation.AuthServices
{
    /// <summary>
    /// Signs a driver in at the fleet back office (TDE) and waits for the answer.
    /// </summary>
    public class FleetPlatformAuthService : IFleetPlatformAuthService
    {
        readonly ITdeServer _tde;

        public FleetPlatformAuthService(ITdeServer tde)
        {
            _tde = tde;
        }

        public FleetUserAuthResult Login(string username, string password, double expiryInHours, bool isPreviousLoggedInUser, bool fetchTokenOnly = false)
        {
            // Turns the callback into a blocking wait on the caller's thread. TrySetResult keeps a
            // second callback from throwing.
            var answer = new TaskCompletionSource<AsyncCompletedEventArgs<LoginResponse>>();
            _tde.Login((sender, e) => answer.TrySetResult(e), username, password, DateTime.UtcNow.AddHours(expiryInHours),
                (uint)Math.Max(0, Math.Round(expiryInHours * 3600)), isHighestPriority: true);
            var e = answer.Task.GetAwaiter().GetResult();
            if (e.Error != null) return new FleetUserAuthResult(e.Error);
            if (e.Cancelled) return new FleetUserAuthResult(new OperationCanceledException("The sign-in was cancelled."));
            // With fetchTokenOnly the token is returned without becoming the server's current
            // authorization.
            if (!fetchTokenOnly) _tde.Authorization = new Authorization(e.Result.Token, e.Result.Expiry);
            return new FleetUserAuthResult(e.Result.Token, e.Result.Expiry);
        }

        /// <summary>Signs in again with a token kept from an earlier sign-in, while it lasts.</summary>
        public FleetUserAuthResult Login(string username, string token, DateTime tokenExpiry, bool isPreviousLoggedInUser)
        {
            // A missing or past token fails as Expired without a server call. The expiry is
            // compared against UtcNow, so it must be a UTC time.
            if (string.IsNullOrEmpty(token) || tokenExpiry <= DateTime.UtcNow)
            {
                return new FleetUserAuthResult(new CommsRequestException(CommsRequestError.Expired, "The stored sign-in has expired."));
            }
            _tde.Authorization = new Authorization(token, tokenExpiry);
            return new FleetUserAuthResult(token, tokenExpiry);
        }
    }
}
