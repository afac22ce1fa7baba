namespace Zennetia.GeoBase.Geocoding
{
}
