using System.Globalization;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Serialization;

namespace Zennetia.Navigation.Feedback
{
    /// <summary>A feedback location's address, kept as JSON, read back for display.</summary>
    public class FormattedAddress
    {
        public IStructuredAddressData AddressData { get; }

        /// <summary>
        /// Private, so instances are made only from JSON.
        /// </summary>
        FormattedAddress(IStructuredAddressData addressData)
        {
            AddressData = addressData;
        }

        /// <summary>
        /// Takes the address JSON in the form FeedbackModel.GeocodedLocation holds.
        /// </summary>
        public static FormattedAddress FromJson(string json) => new FormattedAddress(JSONFormatter.Deserialize<IStructuredAddressData>(json));

        /// <summary>
        /// Formatted for the current culture's name, for example "fr-CA".
        /// </summary>
        public string GetShortLineForm() => AddressFormatter.Default.GetShortLineForm(AddressData, CultureInfo.CurrentCulture.Name);
    }
}
