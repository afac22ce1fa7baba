/*
 * Eight compass points whose values are clockwise degrees from north, 45 apart.
 */
namespace Zennetia.Routing {
	public enum Compass {
		NORTH = 0,
		NORTHEAST = 45,
		EAST = 90,
		SOUTHEAST = 45 + EAST,
		SOUTH = 180,
		SOUTHWEST = 45 + SOUTH,
		WEST = 270,
		NORTHWEST = 45 + WEST
	}
}
