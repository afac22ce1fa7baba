using System.Linq;
using System.Threading.Tasks;
using LanguageExt;
using Zennetia.GeoBase;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>GeoBase's reverse geocoding (the address and road at a place), for the app.</summary>
    public class ReverseGeoCoder : IReverseGeoCoder
    {
        public Address ReverseGeoCode(LatLon location) => GeoCoder.ReverseGeoCode(location);

        public GeoCodeFull ReverseGeoCodeFull(ReverseGeoCodeArgs args) => GeoCoder.ReverseGeoCodeFull(args);

        public GeoCodeFull ReverseGeoCodeFull(LatLon location) => GeoCoder.ReverseGeoCodeFull(location);

        public Task<Option<Address[]>> BulkReverseGeoCodeAsync(LatLon[] locations) =>
            Task.Run(() => Optional(locations.Select(ReverseGeoCode).ToArray()));

        public Task<Option<GeoCodeFull[]>> BulkReverseGeoCodeFullAsync(ReverseGeoCodeArgs[] args) =>
            Task.Run(() => Optional(args.Select(ReverseGeoCodeFull).ToArray()));
    }

    /// <summary>
    /// How often the app may ask for a new GeoStream token (once a minute) and try again to build
    /// the online repository after a failure (after 15 seconds).
    /// </summary>
    public class GeostreamTokenRefreshCooldown : IGeostreamTokenRefreshCooldown
    {
        public static readonly System.TimeSpan TokenRequestInterval = System.TimeSpan.FromMinutes(1);
        public static readonly System.TimeSpan CreationRetryInterval = System.TimeSpan.FromSeconds(15);

        System.DateTime _lastTokenRequest = System.DateTime.MinValue;

        public bool CanRequestTokenUpdate()
        {
            if (System.DateTime.UtcNow - _lastTokenRequest < TokenRequestInterval) return false;
            _lastTokenRequest = System.DateTime.UtcNow;
            return true;
        }

        public System.DateTime GetNextCreationAttemptTimeUtc() => System.DateTime.UtcNow + CreationRetryInterval;

        public bool HasTimeExpired(System.DateTime nextAttemptTime) => System.DateTime.UtcNow >= nextAttemptTime;
    }
}
