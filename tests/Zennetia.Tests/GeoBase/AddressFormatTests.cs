using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>AddressFormatter over the address formats GeoBase carries (Resources/AddressFormats.xml).</summary>
	public class AddressFormatTests
	{
		static StructuredAddressData Address(string number, string street, AddressUnit[] units)
		{
			// Fields the tests don't look at are empty, and a null street gives no street names at
			// all.
			return new StructuredAddressData(string.Empty, units, number, string.Empty, string.Empty,
				street == null ? new string[0] : new[] { street }, new string[0], "Testville", new[] { "CO" }, "80301", Country.USA, LatLon.Empty);
		}

		[Fact]
		public void AnAddressIsFormattedByItsCountrysFormat()
		{
			var formatter = AddressFormatter.Default;
			var address = Address("150", "Main St", new[] { new AddressUnit(UnitType.Apartment, "4") });

			// The country is added only by the WithCountry form; the empty culture uses the
			// country's own format.
			Assert.Equal("150 Main St Apt 4, Testville, CO 80301", formatter.GetLongLineForm(address, string.Empty));
			Assert.Equal("150 Main St Apt 4, Testville, CO 80301, USA", formatter.GetLongLineFormWithCountry(address, "en-US"));
			Assert.Equal(new[] { "150 Main St Apt 4", "Testville, CO 80301" }, formatter.GetLines(address, string.Empty));
			Assert.Equal("150 Main St Apt 4, Testville", formatter.GetShortLineFormWithCity(address, string.Empty));

			var street = new StreetAddressData("1011 1st Ave", "Testville", "80301", "CO", Country.USA);
			Assert.Equal("1011 1st Ave, Testville, CO 80301", formatter.GetLongLineForm(street, string.Empty));
		}

		[Fact]
		public void AnAddressWithoutStreetShowsItsMostSpecificRegion()
		{
			// With no number and no street, the short form falls back to the city rather than the
			// state.
			Assert.Equal("Testville", AddressFormatter.Default.GetShortLineForm(Address(string.Empty, null, new AddressUnit[0]), string.Empty));
		}

		[Fact]
		public void AConfigurationWithoutFormatsIsInvalid()
		{
			// A configuration that names no country formats is rejected when it is loaded.
			Assert.Throws<ConfigurationException>(() => AddressFormatter.CreateFromConfig("<AddressFormats><Countries/></AddressFormats>"));
		}
	}
}
