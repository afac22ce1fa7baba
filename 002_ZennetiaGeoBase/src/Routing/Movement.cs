/*
 * Wraps a movement-type driving event as a route direction and exposes turn details such as target
 * street, exit street, turn angle, country and the start and end intersection nodes. Most
 * properties read live from the wrapped event's intersection or last link when one exists, and
 * otherwise fall back to a backing field set directly, so an instance without those objects can
 * still answer. FirstNode and LastNode are built lazily by walking back from the event's
 * intersection node, and the location indices and appearances are read through them. Tags are kept
 * sorted by distance under a lock.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	[JSONSerializeVersionSpecific(VersionLessThan = "3.5", SerializeAs = "Zennetia.GeoBase.Routing.Movement")]
	public class Movement : Direction
	{
		/// <summary>
		/// The wrapped event; the internal constructor sets it and most getters read through it.
		/// </summary>
		[Serialize]
		private MovementEvent dir;
		[Serialize]
		private MovementType type;
		[Serialize]
		private RouteStop stop;

		public RouteStop RouteStop { get { return stop; } }
		private List<MovementTag> _tags;
		internal bool _justOffStreetAP;
		internal double _movementDegrees;
		internal bool _endOfStreet;
		internal string _primaryExitStreetName;
		internal string _fullPrimaryTargetStreet;
		private Country _country;
		/// <summary>
		/// -1 means no index is known; it is returned unchanged until a node supplies one.
		/// </summary>
		private int m_FirstLocationIndex = -1;
		private int m_LastLocationIndex = -1;
		private MovementNode m_FirstNode;
		private MovementNode m_LastNode;

		protected Movement() { }

		public MovementType MovementType { get { return type; } }

		[Obsolete("No longer supported. Included for backwards compatibility only.")]
		[Serialize(StartAtVersion = "3.8.0.1", StopAtVersion = "4.0.0.0")]
		internal string TurnBoxFileName { get; set; }

		[Obsolete("No longer supported. Included for backwards compatibility only.")]
		[Serialize(StartAtVersion = "3.8.0.1", StopAtVersion = "4.0.0.0")]
		internal string PreAnnouncement { get; set; }

		[Obsolete("No longer supported. Included for backwards compatibility only.")]
		[Serialize(StartAtVersion = "3.8.0.1", StopAtVersion = "4.0.0.0")]
		internal string PostAnnouncement { get; set; }

		[Serialize(StartAtVersion = "3.8.0.0")]
		public int FirstLocationIndex
		{
			get
			{
				// Reading FirstNode may build the nodes; the node's index overwrites the field
				// only when its intersection has an appearance, otherwise the stored value is
				// returned.
				if (FirstNode != null && FirstNode.Inter != null && FirstNode.Inter.IntersectionAppearance != null)
				{
					m_FirstLocationIndex = FirstNode.LocationIndex;
				}
				return m_FirstLocationIndex;
			}
			internal set { m_FirstLocationIndex = value; }
		}

		[Serialize(StartAtVersion = "3.8.0.0")]
		public int LastLocationIndex
		{
			get
			{
				if (LastNode != null && LastNode.Inter != null && LastNode.Inter.IntersectionAppearance != null)
				{
					m_LastLocationIndex = LastNode.LocationIndex;
				}
				return m_LastLocationIndex;
			}
			internal set { m_LastLocationIndex = value; }
		}

		[Serialize(StartAtVersion = "4.78.0.0")]
		public bool JustOffStreetAP { get { return dir.LastLink != null ? dir.LastLink.JustOffStreetAP : _justOffStreetAP; } set { _justOffStreetAP = value; } }

		[Serialize(StartAtVersion = "4.78.0.0")]
		public double MovementDegrees { get { return dir.inter != null ? dir.inter.MovementDegrees : _movementDegrees; } set { _movementDegrees = value; } }

		[Serialize(StartAtVersion = "4.78.0.0")]
		public bool EndOfStreet { get { return dir.inter != null ? dir.inter.EndOfStreet : _endOfStreet; } set { _endOfStreet = value; } }

		/// <summary>
		/// Unlike the neighbouring properties, an explicitly set value wins here over the
		/// intersection's name.
		/// </summary>
		[Serialize(StartAtVersion = "4.78.0.0")]
		public string PrimaryExitStreetName { get { return _primaryExitStreetName == null && dir.inter != null ? dir.inter.PrimaryExitStreetName : _primaryExitStreetName; }
			set { _primaryExitStreetName = value; } }

		[Serialize(StartAtVersion = "4.56.0.0")]
		[OptionalMember]
		public string FullPrimaryTargetStreet { get { return GetFullPrimaryTargetStreet(); } set { _fullPrimaryTargetStreet = value; } }

		[Serialize(StartAtVersion = "4.78.0.0")]
		public Country Country { get { return dir.LastLink != null ? dir.LastLink.Country : _country; } set { _country = value; } }

		private string GetFullPrimaryTargetStreet()
		{
			// A value set directly is returned without computing anything.
			if (_fullPrimaryTargetStreet != null)
			{
				return _fullPrimaryTargetStreet;
			}
			else
			{
				// When both the first and last links are off-street, no target street is chosen
				// and the result starts empty.
				bool bdlt = dir.FirstLink.OffStreet && dir.LastLink != null && dir.LastLink.OffStreet;
				string current = string.Empty;
				if (!bdlt)
				{
					current = ChooseTargetStreet();

					// Drops a bracketed suffix and the character before it, e.g. "Main St [A1]"
					// has '[' at 8 and becomes "Main St"; a '[' at position 0 is left in place.
					if (current.IndexOf("[") > 0)
					{
						current = current.Substring(0, current.IndexOf('[') - 1);
					}
				}
				DirectionLink dl = dir.LastLink;
				// Skips forward past ramp links, INTERINTER links and unnamed links to the first
				// named link, stopping at a waypoint.
				while (dl != null && !(dl is WayPointLink) && ((dl.Flags != null && (dl.Flags.RAMP || dl.Flags.INTERINTER)) || dl.DetailedStreetName.RawNamesArray.Length == 0))
				{
					dl = dl.Next;
				}
				// With no named link before the end or a waypoint, the chosen name is returned as
				// is.
				if (dl == null || dl is WayPointLink)
				{
					return current;
				}
				StreetLink final = dl.GetStreetLink();
				if (final.Street.NameInformation.Length > 0)
				{
					Repositories.SimpleRepository mine = Repositories.SimpleRepository.FindRepository(dl.Street.file);
					{
						foreach (NameInformation ni in final.Street.NameInformation)
						{
							if (ni.HasDetail)
							{
								// Only names with detail are matched, ignoring case, against the
								// chosen name with or without its direction; the first match is
								// replaced by GetTTSStreetName for that link's country.
								if (ni.FullName.Equals(current, StringComparison.CurrentCultureIgnoreCase) || ni.FullName.Equals(StreetNameDetails.WithoutDirection(current), StringComparison.CurrentCultureIgnoreCase))
								{
									current = mine.GetTTSStreetName(ni, dl.QueryCountry());
									return current;
								}
							}
						}
					}
				}

				return current;
			}
		}

		public void AddTag(MovementTag newTag)
		{
			// The lock covers both the lazy list creation and the sorted insert.
			lock (this)
			{
				if (_tags == null)
					_tags = new List<MovementTag>();
				_tags.Add(newTag);
				// Each add re-sorts the whole list, keeping it ascending by DistanceInRadians.
				_tags.Sort((x, y) => x.DistanceInRadians.CompareTo(y.DistanceInRadians));
			}
		}

		public List<MovementTag> GetTags()
		{
			lock (this)
			{
				if (_tags == null)
					_tags = new List<MovementTag>();
			}
			// The same list instance is returned outside the lock, so the caller sees later
			// additions.
			return _tags;
		}

		public MovementNode FirstNode
		{
			get
			{
				// ConstructNodes sets both nodes at once and runs only while the event has an
				// intersection.
				if (m_FirstNode == null && dir.inter != null)
					ConstructNodes();
				return m_FirstNode;
			}
			internal set { m_FirstNode = value; }
		}

		public MovementNode LastNode
		{
			get
			{
				if (m_LastNode == null && dir.inter != null)
					ConstructNodes();
				return m_LastNode;
			}
			internal set { m_LastNode = value; }
		}

		// To construct FirstNode and LastNode need to use the relationship
		// of movements to intersections that for Roundabouts at least
		// can have multiple movements on them.
		private void ConstructNodes()
		{
			// Reuses the intersection's own node when it has one.
			m_LastNode = dir.inter.Node;
			if (m_LastNode == null)
				m_LastNode = new MovementNode(dir.inter);
			IntersectionDescription last = dir.inter;

			// Turns walk back to the pre-turn intersection and roundabouts to their entry; for
			// other events the first node is the last node.
			if (dir is TurnMovementEvent)
				last = ((TurnMovementEvent)dir).InterDesc; // this will have the pre turn name
			else if (dir is RoundAboutMovementEvent)
				last = ((RoundAboutMovementEvent)dir).Entry;

			m_FirstNode = m_LastNode;
			// Follows Prev links until reaching the target intersection, so that intersection must
			// lie on the chain.
			while (m_FirstNode.Inter != last)
				m_FirstNode = m_FirstNode.Prev;
		}

		/// <summary>
		/// Preference order: the direction's street, then the intersection's primary exit name,
		/// then the last link's primary name, then the intersection's exit name, else empty.
		/// </summary>
		internal virtual string ChooseTargetStreet()
		{
			if (!string.IsNullOrEmpty(Street))
				return Street;
			if (!string.IsNullOrEmpty(Dir.inter.PrimaryExitStreetName))
				return Dir.inter.PrimaryExitStreetName;
			if (Dir.LastLink != null && !string.IsNullOrEmpty(Dir.LastLink.DetailedStreetName.PrimaryName))
				return Dir.LastLink.DetailedStreetName.PrimaryName;
			if (!string.IsNullOrEmpty(Dir.inter.ExitStreetName))
				return Dir.inter.ExitStreetName;

			return string.Empty;
		}

		internal override IntersectionAppearance BeginAppearance { get { return FirstNode.interDesc.IntersectionAppearance; } }
		internal override IntersectionAppearance EndAppearance { get { return LastNode.interDesc.IntersectionAppearance; } }
		public override DrivingEvent Dir { get { return dir; } }

		internal Movement(MovementEvent d)
		{
			// Only a departure preceded by a depart event or an arrival takes a route stop; any
			// other movement leaves it null.
			if (d is DepartureMovementEvent && d.prev is DepartEvent)
			{
				DrivingEvent tDir = d.prev;
				stop = (tDir as DepartEvent).RouteStop;
			}
			else if (d is ArrivalMovementEvent)
			{
				DrivingEvent tDir = d.next;
				stop = (tDir as ArriveEvent).RouteStop;
			}

			dir = d;
			type = d.GetMovementType();
		}

		/// <summary>
		/// Non-turn movements report 0.
		/// </summary>
		public int TurnNumber { get { return dir is TurnMovementEvent ? ((dir as TurnMovementEvent).GetTurnNum()) : 0; } }

		public override string XmlDirectionId { get { return string.Empty; } }
	}
}
