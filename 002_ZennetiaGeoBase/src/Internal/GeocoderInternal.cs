/*
 * Callback that hands back a whole query through five out parameters.
 */
using System;

namespace Zennetia.GeoBase.Internal
{
	delegate void QueryProvider( out gb_geocode_addr[] addresses, out StreetAddressMatch[] sam, out IGeoCoder coder, out Int32[] searchArray, out Country cntry );
}
