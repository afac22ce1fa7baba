/*
 * Returns a double cost for an array of stop indices.
 */
namespace Zennetia.GeoBase.Routing
{
	public delegate double GaGetCost(int[] stops);
}
