/*
 * Callback taking a rectangle, a ushort distance and two flag values, one byte and one string.
 */
namespace Zennetia.GeoBase.Routing
{
	internal delegate void AddLink(Rectangle points, ushort distance, byte flags, string flags2);
}
