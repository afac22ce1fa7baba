using System;
using Zennetia.GeoBase.Internal;
namespace Zennetia.GeoBase
{
	/// <summary>
	/// Summary description for Geocode.
	/// </summary>
	[JSONSerializable]
	public class GeoCodeFull
	{
		/// <summary>
		/// The address of the geocoded point.
		/// </summary>
		[Serialize] public Address Address;

		/// <summary>
		/// The interpolated intersection.
		/// </summary>
		[Serialize] public LatLon Intersection;

		/// <summary>
		/// The location of the nearest intersection.
		/// </summary>
		[Serialize(StartAtVersion = "4.61.0.0"), OptionalMember]
		public LatLon Location;

		/// <summary>
		/// Gets the cross street.
		/// </summary>
		/// <value>The cross street.</value>
		[Serialize("crossStreet")]
		public Street CrossStreet
		{
			// Null when no cross street holder exists or it holds no object, so crossStreetFound
			// reads false in both cases.
			get { return LazyCrossStreet == null ? null : LazyCrossStreet.Object == null ? null : LazyCrossStreet.Object.Street; }
			// Builds a new holder that keeps the current intersection, so setting the street never
			// clears a previously set intersection.
			internal set { LazyCrossStreet = new LazyInstance<CrossStreet>(new CrossStreet(value, CrossStreetIntersection)); }
		}

		/// <summary>
		/// Gets the cross street intersection.
		/// </summary>
		/// <value>The cross street intersection.</value>
		[Serialize("crossStreetIntersection")]
		public LatLon CrossStreetIntersection
		{
			// LatLon.Empty stands in for "no cross street", matching the null returned by
			// CrossStreet.
			get { return LazyCrossStreet == null ? LatLon.Empty : LazyCrossStreet.Object == null ? LatLon.Empty : LazyCrossStreet.Object.Intersection; }
			// Keeps the current street, so the street and the intersection can be set in either
			// order without losing the other.
			internal set { LazyCrossStreet = new LazyInstance<CrossStreet>(new CrossStreet(CrossStreet, value)); }
		}

		/// <summary>
		/// Whether a cross street was found. If no cross street was found, it can be assumed that the <see href="GeoCodeSettings.MaximumCrossStreetDistance"/> is set too low.
		/// </summary>
		[Serialize]
		internal bool crossStreetFound
		{
			// Derived from CrossStreet, so it tracks whatever the lazy holder yields at
			// serialization time.
			get { return CrossStreet != null; }
		}

		internal LazyInstance<CrossStreet> LazyCrossStreet;

		/// <summary>
		/// The street or line that the point was geocoded to.
		/// </summary>
		[Serialize]
		public StreetLink StreetLink;

		/// <summary>
		/// Returns the heading of the StreetLink the geocode was found on.
		/// </summary>
		[Serialize]
		internal double heading = 1000;

		/// <summary>
		/// Returns the timezone of the geocode's location.
		/// </summary>
		[Serialize, OptionalMember]
		public TimeZone? TimeZone;
	}
}
