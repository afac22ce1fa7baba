using Zennetia.GeoBase;
using Zennetia.GeoBase.Addresses;
using Zennetia.Navigation.Guidance;

namespace Zennetia.Navigation.ViewModels.Feedback
{
    /// <summary>The address at a marked feedback location, through the app's reverse geocoder.</summary>
    public class FeedbackGeocoder
    {
        readonly IReverseGeoCoder _reverseGeocoder;

        public FeedbackGeocoder(IReverseGeoCoder reverseGeocoder)
        {
            _reverseGeocoder = reverseGeocoder;
        }

        /// <summary>The geocoded address at the location; null where there is none.</summary>
        public IGeocodeResult ReverseGeocode(LatLon location) => _reverseGeocoder.ReverseGeoCode(location)?.ToGeocodeResult();
    }
}
