using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoCoding
{
	/// <summary>
	/// What became of one parsing of the HMM geocoder: its search record, or that it was ignored.
	/// </summary>
	internal class ParsingInfo
	{
		public StreetAddressMatch sam;
		public bool ignored;
	}
}
