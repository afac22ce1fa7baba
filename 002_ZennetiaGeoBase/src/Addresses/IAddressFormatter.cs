using System.Collections.Generic;

namespace Zennetia.GeoBase.Addresses {
    /// <summary>
    /// Provides services for generating strings representing
    /// an address.
    /// </summary>
    public interface IAddressFormatter {
        /// <summary>
        /// Returns a one-line representation of an address
        /// in the culture of the country of the address.
        /// </summary>
        /// <param name="address">The address to format</param>
        /// <param name="cultureName">The culture to format it in</param>
        /// <returns>
        /// A string of the address, or the empty string if the address
        /// isn't representable by that culture
        /// </returns>
        string GetLongLineForm(IAddressData address, string cultureName);

        /// <summary>
        /// Returns a one-line representation of an address
        /// in the culture of the country of the address,
        /// including the country
        /// </summary>
        /// <param name="address">The address to format</param>
        /// <param name="cultureName">The culture to format it in</param>
        /// <returns>
        /// A string of the address, or the empty string if the address
        /// isn't representable by that culture
        /// </returns>
        string GetLongLineFormWithCountry(IAddressData address, string cultureName);

        /// <summary>
        /// Returns a one-line representation of an address
        /// in the culture of the country of the address, omitting
        /// locations larger than a city
        /// </summary>
        /// <param name="address">The address to format</param>
        /// <param name="cultureName">The culture to format it in</param>
        /// <returns>
        /// A string of the address, or the empty string if the address
        /// isn't representable by that culture
        /// </returns>
        string GetShortLineForm(IAddressData address, string cultureName);

        /// <summary>
        /// Has no documentation of its own. By its name it is the short form plus the city, and it
        /// is called with the same arguments as the others.
        /// </summary>
        string GetShortLineFormWithCity(IAddressData address, string cultureName);

        /// <summary>
        /// Returns a multi-line representation of an address
        /// in the culture of the country of the address.
        /// </summary>
        /// <param name="address">The address to format</param>
        /// <param name="cultureName">The culture to format it in</param>
        /// <returns>
        /// An array containing the lines of the address, or null.
        /// </returns>
        IEnumerable<string> GetLines(IAddressData address, string cultureName);

        /// <summary>
        /// Returns a multi-line representation of an address
        /// in the culture of the country of the address, including
        /// the country.
        /// </summary>
        /// <param name="address">The address to format</param>
        /// <param name="cultureName">The culture to format it in</param>
        /// <returns>
        /// An array containing the lines of the address, or null.
        /// </returns>
        IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName);

        /// <summary>
        /// Gets the name of a country in a specified culture.
        /// </summary>
        /// <param name="country">The country.</param>
        /// <param name="cultureName">The culture in which to write the country</param>
        /// <returns>The address of the country in that culture.</returns>
        string GetCountryString(Country country, string cultureName);

        /// <summary>
        /// Returns an assorted set of labels in the given language, for things like
        /// besides this one, statename, countyname, zipname, and the like.
        /// </summary>
        /// <param name="cultureName">The culture to use</param>
        /// <returns>An associative array mapping tokens to words.</returns>
        IDictionary<string, string> GetLabelNames(string cultureName);

        /// <summary>
        /// Returns the components of an address in the given language in the order that they
        /// should appear. End users should construct their addresses using
        /// GetLines()
        /// </summary>
        /// <param name="cultureName">The culture to use</param>
        /// <returns>The assorted components</returns>
        IEnumerable<string> GetOrderedComponents(string cultureName);

        /// <summary>
        /// Translates a list of AddressUnits to localized human-readable output.
        /// </summary>
        string GetLocalizedUnitString(AddressUnit[] units, string cultureName);

        /// <summary>
        /// Translates a list of AddressUnits to localized human-readable output.
        /// </summary>
        string GetLocalizedUnitString(AddressUnit[] units, Country country);
    }
}
