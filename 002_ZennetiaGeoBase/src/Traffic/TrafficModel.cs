namespace Zennetia.GeoBase.Traffic
{
}
