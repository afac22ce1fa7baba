using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Zennetia.Navigation.Comms;

namespace Zennetia.Navigation.AuthServices
{
    /// <summary>
    /// Asks the back office at which server locations (regions) a username is known.
    /// </summary>
    public class UserDiscoveryService : IUserDiscoveryService
    {
        readonly TdeServer _tde;

        public UserDiscoveryService(TdeServer tde)
        {
            _tde = tde;
        }

        /// <summary>The user's regions (none when the name is unknown); throws when not answered.</summary>
        public UserDiscoveryResult DiscoverUser(string username)
        {
            var answer = new TaskCompletionSource<AsyncCompletedEventArgs<UserDiscoveryResponse>>();
            _tde.DiscoverUser((sender, e) => answer.TrySetResult(e), username);
            var answered = answer.Task.GetAwaiter().GetResult();
            if (answered.Error != null) ExceptionDispatchInfo.Capture(answered.Error).Throw();
            var response = answered.Result;
            var regions = response.Locations
                .Select(l => Enum.TryParse(l, true, out Region region) ? (Region?)region : null)
                .Where(r => r.HasValue)
                .Select(r => r.Value)
                .ToArray();
            return new UserDiscoveryResult(username, regions);
        }
    }
}
