/*
 * Pairs a LatLon location with a heading, settable only through the constructors. The default is
 * LatLon.Empty with heading 0.
 */
using Zennetia.GeoBase;

namespace Zennetia.Navigation.Mapping
{
	public class Orientation
	{
		public LatLon Location { get; private set; }
		public double Heading { get; private set; }

		public Orientation()
		{
			Location = LatLon.Empty;
			Heading = 0.0;
		}

		public Orientation(LatLon position, double heading)
		{
			Location = position;
			Heading = heading;
		}
	}
}
