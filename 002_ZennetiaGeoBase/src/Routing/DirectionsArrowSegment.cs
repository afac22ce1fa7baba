/*
 * Joins two arrow points and works out the distance between them in meters on first read, then
 * keeps it.
 */
using Zennetia.GeoBase.Geometry;

namespace Zennetia.GeoBase.Routing
{
	class DirectionsArrowSegment
	{
		public DirectionsArrowPoint Start;
		public DirectionsArrowPoint End;
		double length;
		public DirectionsArrowSegment(DirectionsArrowPoint ptA, DirectionsArrowPoint ptB)
		{
			Start = ptA;
			End = ptB;
			// A value of -1 means not yet measured. A zero-length result is not below 0, so it is
			// kept as well.
			length = -1d;
		}

		public double Length
		{
			get
			{
				if (length < 0d)
					length = Start.Location.DistanceTo(End.Location, DistanceUnit.METERS);

				return length;
			}
		}
	}
}
