/*
 * A plain street/city/state/zip address, and a match paired with its query record.
 */
namespace Zennetia.GeoBase.Internal.GeoCoderDesktop
{
	internal struct PrepAddress
	{
		public string Street;
		public string City;
		public string State;
		public int Zip;
	}

	internal struct SAMandAddress
	{
		public StreetAddressMatch Sam;
		public gb_geocode_addr Addr;
	}
}
