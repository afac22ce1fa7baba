using System.Runtime.CompilerServices;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Internal class used for GeoJSON export of ramps
	/// </summary>
    [Unobfuscated]
	internal partial class RampEnds : GISObject, IMapFeature
	{
		/// <summary>
		/// Location of the intersection that this ramp leads to
		/// </summary>
		public LatLon Intersection { get; private set; }
		/// <summary>
		/// The start and end locations of the ramp itself
		/// </summary>
		public LatLon[] RampEndLocations { get; private set; }

		/// <inheritdoc />
		public override FeatureType FeatureType { get { return FeatureType.Point; } }

		/// <inheritdoc />
		public override string WKT { get { return "POINT(" + Intersection.WKT + ")"; } }

		/// <inheritdoc />
		public override double DistanceTo(LatLon location, DistanceUnit units)
		{
			// Distance is measured from the intersection only; the ramp end locations are ignored.
			return Intersection.DistanceTo(location, units);
		}
	}
}
