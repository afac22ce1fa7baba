using System;
using System.Collections;
using System.Text;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Provides information related to a specific driving event such as arrival or turn.
	/// </summary>
	[Unobfuscated, JSONSerializable, Preserve(AllMembers = true)]
	public abstract class Direction
	{
		public enum CompassDirection
		{
			NORTH,
			NORTHEAST,
			EAST,
			SOUTHEAST,
			SOUTH,
			SOUTHWEST,
			WEST,
			NORTHWEST,
			NONE
		}

		protected Direction()
		{
		}

		public override string ToString()
		{
			return Instructions;
		}

		public abstract DrivingEvent Dir { get; }

		public LatLon Location
		{
			get { return Dir.location; }
		}

		public double GetDistance(DistanceUnit units)
		{
			return MathUtil.DistToUnits(Dir.distance, units);
		}

		public string Instructions
		{
			get { return Dir.GetTextDirections(); }
		}

		public abstract string XmlDirectionId { get; }

		public string GetTextDirections()
		{
			return Dir.MessagesBundle.GetString("Directions", XmlDirectionId, this);
		}

		internal virtual IntersectionAppearance BeginAppearance
		{
			get { return Dir.inter.IntersectionAppearance; }
		}

		internal virtual IntersectionAppearance EndAppearance
		{
			get { return Dir.inter.IntersectionAppearance; }
		}

		/// <summary>
		/// Contains the duration of the driving event. This represents the amount of time that the traveller
		/// is anticipated to spend in this event.
		/// </summary>
		public TimeSpan Time
		{
			get { return TimeSpan.FromSeconds(Dir.Time); }
		}

		/// <summary>
		/// Total amount of time to traverse this event.
		/// </summary>
		public TimeSpan Duration
		{
			get { return TimeSpan.FromSeconds(Dir.Duration); }
		}


		public CompassDirection Heading
		{
			get
			{
				// Sectors are 45 degrees wide and centred on each compass point. For example, 350
				// normalizes and maps back to NORTH because it lies past 337.5.
				var hd = MathUtil.NormalizeHeading(Dir.heading);

				if (hd < 22.5)
					return CompassDirection.NORTH;

				if (hd < 67.5)
					return CompassDirection.NORTHEAST;

				if (hd < 112.5)
					return CompassDirection.EAST;

				if (hd < 157.5)
					return CompassDirection.SOUTHEAST;

				if (hd < 202.5)
					return CompassDirection.SOUTH;

				if (hd < 247.5)
					return CompassDirection.SOUTHWEST;

				if (hd < 292.5)
					return CompassDirection.WEST;

				if (hd < 337.5)
					return CompassDirection.NORTHWEST;

				return CompassDirection.NORTH;
			}
		}

		public DistanceValue Distance
		{
			get
			{
				return Dir.Distance;
			}
		}

		public string HeadingString
		{
			// The whole Direction is passed so the message template can read its properties.
			get { return Dir.MessagesBundle.GetString("Strings", "gb_compass_heading", this); }
		}

		public ArrayList Notes
		{
			get { return Dir.GetNotes(); }
		}

		/// <summary>
		/// Returns the street orientation for this driving event.
		/// For turns this would be the street name of the outbound street.
		/// <seealso cref="DrivingEvent.TargetStreet"/>
		/// </summary>
		public string Street
		{
			get { return Dir.TargetStreet; }
		}

		public void ZoomTo(IMap aMap)
		{
			Dir.ZoomTo(aMap, false);
		}

		public void ZoomTo(IMap aMap, bool force)
		{
			Dir.ZoomTo(aMap, force);
		}

		/// <summary>
		/// Determined by the concrete type of the underlying DrivingEvent.
		/// </summary>
		public bool IsArrival
		{
			get { return Dir is ArrivalMovementEvent; }
		}

		public bool IsDeparture
		{
			get { return Dir is DepartureMovementEvent; }
		}

		/// <summary>
		/// Returns the points of this driving event.
		/// </summary>
		public LatLon[] Points
		{
			get { return Dir.Points; }
		}
	}
}
