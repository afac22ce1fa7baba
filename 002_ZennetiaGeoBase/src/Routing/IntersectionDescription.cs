/*
 * Records one route manoeuvre at an intersection: the inbound and outbound directed links, the
 * other street links meeting at that point, street names, headings, and a packed set of yes/no
 * traits. Instances form a doubly linked chain along the route through weak references, built by
 * the public constructor or ReLink, so a neighbour is reachable only while something else holds
 * it. Headings of the other links are derived lazily from their geometry at the intersection
 * location and feed the left/right street tests and side-link queries. Entry and exit headings can
 * be shifted for divided roads, and traversability checks combine travel-direction flags with the
 * routing vehicle type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.IO;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>Represents the information regarding a "movement" between two (2) <see cref="DirectionLink"/>s.</summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class IntersectionDescription
	{
		#region Variables

		/// <summary>
		/// Turns a Bits member into a single-bit mask by its ordinal; e.g. TurnLeft (ordinal 2)
		/// gives 1 &lt;&lt; 2 = 4. All thirteen members fit in the 16-bit flags field.
		/// </summary>
		private ushort GetFlagMask(Bits bit)
		{
			return (ushort)(1 << (int)bit);
		}

		[Serialize]
		internal LatLon loc;
		/// <summary>
		/// Holds every boolean trait exposed below, one bit per Bits member, and is serialized as
		/// one number.
		/// </summary>
		[Serialize]
		ushort flags;

		[Serialize]
		public double Time;
		[Serialize]
		public float MinTurn;
		
		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		[OptionalMember]
		public List<StreetLink> OtherLinks;

		/// <summary>
		/// Cache for OtherHeadings; index i holds the heading of OtherLinks[i].
		/// </summary>
		List<double> otherHeadings;

		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		[OptionalMember]
		public List<double> OtherHeadings
		{
			get
			{
				// Rebuilt only when missing or when its count differs from OtherLinks.Count, which
				// keeps both lists index-aligned for the loops that read them in parallel.
				// OtherLinks must be non-null here.
				if (otherHeadings == null || otherHeadings.Count != OtherLinks.Count)
				{
					otherHeadings = new List<double>();
					for (int i = 0; i < OtherLinks.Count; i++)
					{
						var points = OtherLinks[i].Points;
						// A link with fewer than two points has no direction, so 0 is stored to
						// keep the indexes aligned.
						if (points.Length < 2)
						{
							otherHeadings.Add(0);
						}
						else if (points[0] == loc)
						{
							// When the link starts here, the heading runs from its first point to
							// its second, pointing away from the intersection.
							otherHeadings.Add(MathUtil.GetHeading(points[0], points[1]));
						}
						else if (points[points.Length - 1] == loc)
						{
							// When the link ends here, its last two points are taken in reverse,
							// so the heading also points away from the intersection.
							otherHeadings.Add(MathUtil.GetHeading(points[points.Length - 1], points[points.Length - 2]));
						}
						else
						{
							// A link that touches this location at neither end also gets 0.
							otherHeadings.Add(0);
						}
					}
				}

				return otherHeadings;
			}
		}

		[Serialize]
		internal IntersectionType _Type;
		[Serialize]
		IntersectionType _SecondType;

		/// <summary>The link that leads to the <see cref="IntersectionDescription"/>.</summary>
		[Serialize]
		public DirectionLink inbound;
		/// <summary>The exit path of the <see cref="IntersectionDescription"/>.</summary>
		[Serialize]
		public DirectionLink outbound;

		[Serialize(StartAtVersion = "4.21.0.0")]
		[OptionalMember]
		public StreetNameDetails EnterStreetNameDetails;

		[Serialize(StartAtVersion = "4.21.0.0")]
		[OptionalMember]
		public StreetNameDetails ExitStreetNameDetails;

		/// <summary>
		/// Legacy string form of EnterStreetNameDetails, serialized only before the details fields
		/// start; the setter wraps the text in a SingleStreetNameDetails so older data still fills
		/// the details field, and the getter yields an empty string when no details exist.
		/// </summary>
		[Serialize(StopAtVersion = "4.21.0.0")]
		[OptionalMember]
		public string EnterStreetName
		{
			get
			{
				if (EnterStreetNameDetails == null)
				{
					return string.Empty;
				}

				return EnterStreetNameDetails.ConcatenatedName;
			}
			set
			{
				EnterStreetNameDetails = new StreetNameDetails.SingleStreetNameDetails(value);
			}
		}

		[Serialize(StopAtVersion = "4.21.0.0")]
		[OptionalMember]
		public string ExitStreetName
		{
			get
			{
				if (ExitStreetNameDetails == null)
				{
					return string.Empty;
				}

				return ExitStreetNameDetails.ConcatenatedName;
			}
			set
			{
				ExitStreetNameDetails = new StreetNameDetails.SingleStreetNameDetails(value);
			}
		}

		/// <summary>
		/// Unlike the other legacy name properties, this getter returns the details' PrimaryName,
		/// not the concatenated name.
		/// </summary>
		[Serialize(StartAtVersion = "3.6.0.3", StopAtVersion = "4.21.0.0")]
		[OptionalMember]
		public string PrimaryExitStreetName
		{
			get
			{
				if (PrimaryExitStreetNameDetails == null)
				{
					return string.Empty;
				}

				return PrimaryExitStreetNameDetails.PrimaryName;
			}
			set
			{
				PrimaryExitStreetNameDetails = new StreetNameDetails.SingleStreetNameDetails(value);
			}
		}

		[Serialize(StartAtVersion = "4.21.0.0")]
		[OptionalMember]
		public StreetNameDetails PrimaryExitStreetNameDetails;

		/// <summary>Number of metres to <see cref="ExitStreetName"/> from the intersection.</summary>
		[Serialize]
		public double ExitDistance;

		[Serialize(StopAtVersion = "4.21.0.0")]
		[OptionalMember]
		public string LeftStreetName
		{
			get
			{
				if (LeftStreetNameDetails == null)
				{
					return string.Empty;
				}

				return LeftStreetNameDetails.ConcatenatedName;
			}
			set
			{
				LeftStreetNameDetails = new StreetNameDetails.SingleStreetNameDetails(value);
			}
		}
		[Serialize(StopAtVersion = "4.21.0.0")]
		[OptionalMember]
		public string RightStreetName
		{
			get
			{
				if (RightStreetNameDetails == null)
				{
					return string.Empty;
				}

				return RightStreetNameDetails.ConcatenatedName;
			}
			set
			{
				RightStreetNameDetails = new StreetNameDetails.SingleStreetNameDetails(value);
			}
		}

		[Serialize(StartAtVersion = "4.21.0.0")]
		[OptionalMember]
		public StreetNameDetails LeftStreetNameDetails;
		[Serialize(StartAtVersion = "4.21.0.0")]
		[OptionalMember]
		public StreetNameDetails RightStreetNameDetails;

		[Serialize]
		public float EntryHeading;
		[Serialize]
		public float ExitHeading;
		[Serialize]
		public FeatureInfo InboundStreet;
		[Serialize]
		public FeatureInfo OutboundStreet;
		[Serialize]
		public ushort InboundLink;
		[Serialize]
		public ushort OutboundLink;
		/// <summary>
		/// Not serialized, so after reading it keeps its default; GetEntryHeading, GetExitHeading
		/// and CrossableTurn all branch on it.
		/// </summary>
		public DrivingSide DrivingSide;

		#region Time Saving Properties

		internal MovementNode Node;
		ArrayList notes;

		/// <summary>
		/// Assigned only by the public constructor and not serialized; LocationIndex reads it
		/// without a null check, while Intersection returns null when it is unset.
		/// </summary>
		IntersectionAppearance m_interApp;

		#endregion

		public double MaxLeftTurnAngle;
		public double MaxRightTurnAngle;

		public double TurnAngle;

		#endregion

		#region Properties

		/// <summary>
		/// Previous description in the chain, held through a WeakReference so the chain keeps no
		/// neighbour alive; the getter returns null once the target is collected or was never set.
		/// Setting null stores a reference whose IsAlive is false, which also reads back as null.
		/// </summary>
		internal IntersectionDescription m_last
		{
			get
			{
				if (_weakM_lastRef == null || !_weakM_lastRef.IsAlive)
				{
					return null;
				}

				return (IntersectionDescription)_weakM_lastRef.Target;
			}
			set
			{
				_weakM_lastRef = new System.WeakReference(value);
			}
		}

		System.WeakReference _weakM_lastRef;
		System.WeakReference _weakM_nextRef;

		/// <summary>
		/// Next description, held the same way as m_last.
		/// </summary>
		internal IntersectionDescription m_next
		{
			get
			{
				if (_weakM_nextRef == null || !_weakM_nextRef.IsAlive)
				{
					return null;
				}

				return (IntersectionDescription)_weakM_nextRef.Target;
			}
			set
			{
				_weakM_nextRef = new System.WeakReference(value);
			}
		}

		public int LocationIndex { get { return m_interApp.LocationIndex; } }

		public IntersectionAppearance IntersectionAppearance { get { return m_interApp; } }

		public Intersection Intersection { get { return m_interApp == null ? null : m_interApp.Inter; } }

		public double Lat { get { return loc.Lat; } }

		/// <summary>The longitude of this IntersectionDescription.</summary>
		public double Lon { get { return loc.Lon; } }

		/// <summary>
		/// Each boolean property below reads one bit of flags and sets it with OR or clears it with
		/// AND-NOT, leaving other bits untouched; e.g. with flags = 5, clearing SideStreetDivider
		/// (mask 1) gives 4.
		/// </summary>
		public bool SideStreetDivider
		{
			get { return (flags & GetFlagMask(Bits.SideStreetDivider)) != 0; }
			set
			{
				if (value)
				{
					flags |= GetFlagMask(Bits.SideStreetDivider);
				}
				else
				{
					flags &= (ushort)~GetFlagMask(Bits.SideStreetDivider);
				}
			}
		}

		public bool MultiDigitToSingleDigitStreetLink
		{
			get { return (flags & GetFlagMask(Bits.MultiDigitToSingleDigitStreetLink)) != 0; }
			set
			{
				if (value)
				{
					flags |= GetFlagMask(Bits.MultiDigitToSingleDigitStreetLink);
				}
				else
				{
					flags &= (ushort)~GetFlagMask(Bits.MultiDigitToSingleDigitStreetLink);
				}
			}
		}

		public bool HasOtherSameName
		{
			get { return (flags & GetFlagMask(Bits.HasOtherSameName)) != 0; }
			set
			{
				if (value)
				{
					flags |= GetFlagMask(Bits.HasOtherSameName);
				}
				else
				{
					flags &= (ushort)~GetFlagMask(Bits.HasOtherSameName);
				}
			}
		}

		public bool TurnLeft
		{
			get { return (flags & GetFlagMask(Bits.TurnLeft)) != 0; }
			set
			{
				if (value)
				{
					flags |= GetFlagMask(Bits.TurnLeft);
				}
				else
				{
					flags &= (ushort)~GetFlagMask(Bits.TurnLeft);
				}
			}
		}

		public bool TurnRight
		{
			get { return (flags & GetFlagMask(Bits.TurnRight)) != 0; }
			set
			{
				if (value)
				{
					flags |= GetFlagMask(Bits.TurnRight);
				}
				else
				{
					flags &= (ushort)~GetFlagMask(Bits.TurnRight);
				}
			}
		}

		internal bool RealTurn
		{
			get { return (flags & GetFlagMask(Bits.RealTurn)) != 0; }
			set
			{
				if (value)
				{
					flags |= GetFlagMask(Bits.RealTurn);
				}
				else
				{
					flags &= (ushort)~GetFlagMask(Bits.RealTurn);
				}
			}
		}

		public bool EnterStreetFreeway
		{
			get { return (flags & GetFlagMask(Bits.EnterStreetFreeway)) != 0; }
			set
			{
				if (value)
				{
					flags |= GetFlagMask(Bits.EnterStreetFreeway);
				}
				else
				{
					flags &= (ushort)~GetFlagMask(Bits.EnterStreetFreeway);
				}
			}
		}

		public bool ExitStreetFreeway
		{
			get { return (flags & GetFlagMask(Bits.ExitStreetFreeway)) != 0; }
			set
			{
				if (value)
				{
					flags |= GetFlagMask(Bits.ExitStreetFreeway);
				}
				else
				{
					flags &= (ushort)~GetFlagMask(Bits.ExitStreetFreeway);
				}
			}
		}

		public bool EndOfStreet
		{
			get { return (flags & GetFlagMask(Bits.EndOfStreet)) != 0; }
			set
			{
				if (value)
				{
					flags |= GetFlagMask(Bits.EndOfStreet);
				}
				else
				{
					flags &= (ushort)~GetFlagMask(Bits.EndOfStreet);
				}
			}
		}

		public bool ChangesName
		{
			get { return (flags & GetFlagMask(Bits.ChangesName)) != 0; }
			set
			{
				if (value)
				{
					flags |= GetFlagMask(Bits.ChangesName);
				}
				else
				{
					flags &= (ushort)~GetFlagMask(Bits.ChangesName);
				}
			}
		}

		[System.Obsolete("Please use 'HasLeft'.")]
		public bool Hasleft { get { return HasLeft; } set { HasLeft = value; } }

		/// <summary>Indicates whether the left side of this <see cref="IntersectionDescription"/> has a street.</summary>
		public bool HasLeft
		{
			get { return (flags & GetFlagMask(Bits.Hasleft)) != 0; }
			set
			{
				if (value)
				{
					flags |= GetFlagMask(Bits.Hasleft);
				}
				else
				{
					flags &= (ushort)~GetFlagMask(Bits.Hasleft);
				}
			}
		}

		[System.Obsolete("Please use 'HasRight'.")]
		public bool Hasright { get { return HasRight; } set { HasRight = value; } }

		/// <summary>Indicates whether the right side of this <see cref="IntersectionDescription"/> has a street.</summary>
		public bool HasRight
		{
			get { return (flags & GetFlagMask(Bits.Hasright)) != 0; }
			set
			{
				if (value)
				{
					flags |= GetFlagMask(Bits.Hasright);
				}
				else
				{
					flags &= (ushort)~GetFlagMask(Bits.Hasright);
				}
			}
		}

		public bool IsIllegal
		{
			get { return (flags & GetFlagMask(Bits.IsIllegal)) != 0; }
			set
			{
				if (value)
				{
					flags |= GetFlagMask(Bits.IsIllegal);
				}
				else
				{
					flags &= (ushort)~GetFlagMask(Bits.IsIllegal);
				}
			}
		}

		/// <summary>If there is another <see cref="IntersectionDescription"/> after this one it is provided here.</summary>
		public IntersectionDescription next { get { return m_next; } }

		/// <summary>If there is another <see cref="IntersectionDescription"/> before this one it is provided here.</summary>
		public IntersectionDescription last { get { return m_last; } }

		///<summary>Returns the degrees movement through this <see cref="IntersectionDescription"/>.</summary>
		public double MovementDegrees { get { return MathUtil.HeadingDiff(EntryHeading, ExitHeading); } }

		/// <summary>
		/// True only when the appearance is a stop appearance whose intersection's end point is a
		/// Waypoint; IsBreak applies the same test for Break.
		/// </summary>
		internal bool IsWaypoint
		{
			get
			{
				if (IntersectionAppearance is StopIntersectionAppearance
					&& (IntersectionAppearance.Inter as StopIntersection).EndPoint is Waypoint)
				{
					return true;
				}

				return false;
			}
		}

		internal bool IsBreak
		{
			get
			{
				if (IntersectionAppearance is StopIntersectionAppearance
					&& (IntersectionAppearance.Inter as StopIntersection).EndPoint is Break)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>Describes the type of <see cref="IntersectionDescription"/>.</summary>
		public IntersectionType Type
		{
			get { return _Type; }
			set { _Type = value; }
		}

		public IntersectionType SecondType
		{
			get { return _SecondType; }
			set { _SecondType = value; }
		}

		#endregion

		#region Ctors

		/// <summary>
		/// Leaves OtherLinks null; OtherHeadings and the loops below dereference it, so it must be
		/// filled before use.
		/// </summary>
		internal IntersectionDescription() { }

		/// <summary>Creates a new instance of <see cref="IntersectionDescription"/> with the associated data.</summary>
		/// <param name="last">The previous IntersectionDescription along the route.</param>
		/// <param name="interApp">The appearance of this IntersectionDescription.</param>
		public IntersectionDescription(IntersectionDescription last, IntersectionAppearance interApp)
		{
			// The previous description is pointed forward at this one, so creating descriptions in
			// route order links the chain both ways. interApp must be non-null.
			m_last = last;
			loc = interApp.Location;
			m_next = null;
			m_interApp = interApp;
			OtherLinks = new List<StreetLink>();

			if (m_last != null)
			{
				m_last.m_next = this;
			}
		}

		#endregion

		#region Functions

		/// <summary>
		/// For an end point, follows Next from outbound and returns the first StartHeading from a
		/// link with at least two points and a defined heading.
		/// </summary>
		public double GetEntryHeading()
		{
			if (Type == IntersectionType.int_EndPoint)
			{
				for (var link = outbound; link != null; link = link.Next)
				{
					if (link.Points.Length >= 2 && !double.IsNaN(link.StartHeading))
					{
						return link.StartHeading;
					}
				}
			}

			// For a divided (MULTIDIGIT) inbound road, seeks exactly one other divided link that
			// is traversable from here, shares a name with the inbound link, has an end at this
			// location, and whose HeadingDiff from the inbound end heading, times the side sign,
			// is below 120.
			if (inbound != null && inbound.Flags.MULTIDIGIT && !double.IsNaN(inbound.EndHeading))
			{
				// Left-side driving gives -1, right-side 1, anything else 0; with 0 every diff
				// becomes 0, so every candidate passes the 120 test.
				var direction = DrivingSide == DrivingSide.Left
					? -1
					: DrivingSide == DrivingSide.Right
						? 1
						: 0;

				bool foundLink = false;
				foreach (var otherLink in OtherLinks)
				{
					if (!otherLink.Flags.MULTIDIGIT || !LinkCanBeTraversedFromHere(otherLink))
					{
						continue;
					}
					bool nameMatches = false;
					foreach (var name in otherLink.Names)
					{
						if (inbound.Name.IndexOf(name) != -1)
						{
							nameMatches = true;
							break;
						}
					}

					if (!nameMatches)
					{
						continue;
					}
					var links = new List<LatLon>(otherLink.Points);
					if (links.Count < 2)
					{
						continue;
					}
					if (links[0] != loc && links[links.Count - 1] != loc)
					{
						continue;
					}

					if (links[0] != loc)
					{
						links.Reverse();
					}

					var diff = MathUtil.HeadingDiff(inbound.EndHeading, MathUtil.GetHeading(links[1], links[0])) * direction;

					// A second qualifying link clears foundLink and ends the loop, so an ambiguous
					// case falls back to EntryHeading.
					if (diff < 120)
					{
						if (foundLink)
						{
							foundLink = false;
							break;
						}

						foundLink = true;
					}
				}

				if (foundLink)
				{
					// Shifts the inbound end heading 40 degrees by the side sign; e.g. EndHeading
					// 10 with one match gives 50 for right-side driving and -30 for left-side,
					// with no wrapping.
					return inbound.EndHeading + (40 * direction);
				}
			}

			// Also reached when the end-point search finds no usable link.
			return EntryHeading;
		}

		/// <summary>
		/// Mirrors GetEntryHeading for the outbound side: end points walk inbound links back
		/// through Prev for a usable EndHeading, and a divided outbound road with exactly one
		/// matching other link returns StartHeading plus 40 times the side sign.
		/// </summary>
		public double GetExitHeading()
		{
			if (Type == IntersectionType.int_EndPoint)
			{
				for (var link = inbound; link != null; link = link.Prev)
				{
					if (link.Points.Length >= 2 && !double.IsNaN(link.EndHeading))
					{
						return link.EndHeading;
					}
				}
			}

			if (outbound != null && outbound.Flags.MULTIDIGIT && !double.IsNaN(outbound.StartHeading))
			{
				var direction = DrivingSide == DrivingSide.Left ? -1 : DrivingSide == DrivingSide.Right ? 1 : 0;
				bool foundLink = false;
				foreach (var otherLink in OtherLinks)
				{
					// The traversability test is not negated here, so candidates are the divided
					// links that LinkCanBeTraversedFromHere rejects.
					if (!otherLink.Flags.MULTIDIGIT || LinkCanBeTraversedFromHere(otherLink))
					{
						continue;
					}
					bool nameMatches = false;
					foreach (var name in otherLink.Names)
					{
						if (outbound.Name.IndexOf(name) != -1)
						{
							nameMatches = true;
							break;
						}
					}

					if (!nameMatches)
					{
						continue;
					}
					var links = new List<LatLon>(otherLink.Points);
					if (links.Count < 2)
					{
						continue;
					}
					if (links[0] != loc && links[links.Count - 1] != loc)
					{
						continue;
					}

					if (links[0] != loc)
					{
						links.Reverse();
					}

					// The other link's heading is measured from this location outward, whereas
					// GetEntryHeading measures it toward this location.
					var diff = MathUtil.HeadingDiff(
						outbound.StartHeading,
						MathUtil.GetHeading(links[0], links[1])
					) * direction;

					if (diff < 120)
					{
						if (foundLink)
						{
							foundLink = false;
							break;
						}

						foundLink = true;
					}
				}

				if (foundLink)
				{
					return outbound.StartHeading + (40 * direction);
				}
			}

			return ExitHeading;
		}

		/// <summary>
		/// Attaches this description after a new predecessor and clears its forward link, making it
		/// the chain's tail until another description links after it.
		/// </summary>
		internal void ReLink(IntersectionDescription last)
		{
			m_last = last;
			if (m_last != null)
			{
				m_last.m_next = this;
			}
			m_next = null;
		}

		/// <summary>
		/// The notes list is created on first use, so descriptions without notes keep it null.
		/// </summary>
		internal void AddNote(DrivingNoteEvent note)
		{
			if (notes == null)
			{
				notes = new ArrayList();
			}
			notes.Add(note);
		}

		/// <summary>Gets all of the <see cref="DrivingNoteEvent"/>s associated with this <see cref="IntersectionDescription"/>.</summary>
		public DrivingNoteEvent[] GetNotes()
		{
			// Callers get an empty array, not null, when no note was added.
			if (notes == null)
			{
				return new DrivingNoteEvent[] { };
			}

			return (DrivingNoteEvent[])notes.ToArray(typeof(DrivingNoteEvent));
		}

		/// <summary>
		/// Promotes SecondType to Type and clears SecondType, returning the old Type; e.g. Type A,
		/// SecondType B become B and int_None, and UnshoveType(A) restores A and B if Type was not
		/// changed in between.
		/// </summary>
		internal IntersectionType ShoveType()
		{
			var orig = Type;
			Type = SecondType;
			SecondType = IntersectionType.int_None;
			return orig;
		}

		internal void UnshoveType(IntersectionType originalType)
		{
			SecondType = Type;
			Type = originalType;
		}

		/// <summary>
		/// True only when CrossableTurn holds (left turn with right-side driving, or right turn
		/// with left-side driving) and AllOtherLinksLeaveIntersection does not.
		/// </summary>
		internal bool InstructionCrossesTraffic()
		{
			if (!CrossableTurn())
			{
				return false;
			}

			if (AllOtherLinksLeaveIntersection())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// A two-way outbound link gives false at once; otherwise every other link must be one-way
		/// and enterable from here ('T' ending here or 'F' starting here), so an empty OtherLinks
		/// list gives true. outbound must be non-null.
		/// </summary>
		private bool AllOtherLinksLeaveIntersection()
		{
			if (outbound.Flags.DIR_TRAVEL == 'B')
			{
				return false;
			}

			foreach (var otherLink in OtherLinks)
			{
				if (!(otherLink.LastPoint == loc && otherLink.Flags.DIR_TRAVEL == 'T')
					&& !(otherLink.FirstPoint == loc && otherLink.Flags.DIR_TRAVEL == 'F'))
				{
					return false;
				}
			}

			return true;
		}

		private bool CrossableTurn()
		{
			return (DrivingSide == DrivingSide.Right && TurnLeft) || (DrivingSide == DrivingSide.Left && TurnRight);
		}

		/// <summary>
		/// Goes through the road network links to find all those intersecting links that
		/// are on the left or the right road and returns them.
		/// </summary>
		/// <param name="turnDir">Turn direction</param>
		/// <returns>All links on the left or the right road.</returns>
		public List<Pair<LatLon, LatLon>> GetLeftOrRightStreetLinks(MovementType turnDir)
		{
			// Only Left and Right reach the loop; every other movement type falls through to the
			// exception.
			switch (turnDir)
			{
				case MovementType.Left:
				case MovementType.Right:
					var links = new List<Pair<LatLon, LatLon>>();
					for (int i = 0; i < OtherLinks.Count; i++)
					{
						var otherLink = OtherLinks[i];
						double heading = OtherHeadings[i];
						if (turnDir == MovementType.Left && IsLeftStreet(otherLink, heading))
						{
							// Each match is returned as its first and last point, not its full
							// geometry.
							links.Add(new Pair<LatLon, LatLon>(otherLink.FirstPoint, otherLink.LastPoint));
						}

						if (turnDir == MovementType.Right && IsRightStreet(otherLink, heading))
						{
							links.Add(new Pair<LatLon, LatLon>(otherLink.FirstPoint, otherLink.LastPoint));
						}
					}

					return links;
			}

			throw new System.ArgumentException("GetSideLinksOfTurnType Accepts only \"MovementType.Left\" or \"MovementType.Right\".");
		}

		/// <summary>
		/// Decides from the first other link on the requested side: true when it lacks the MANEUVER
		/// flag, false when no link is on that side.
		/// </summary>
		internal bool LeftOrRightStreetLinkIsSafeToCount(MovementType turnDir)
		{
			switch (turnDir)
			{
				case MovementType.Left:
				case MovementType.Right:
					for (int i = 0; i < OtherLinks.Count; i++)
					{
						var otherLink = OtherLinks[i];
						var heading = OtherHeadings[i];
						if ((turnDir == MovementType.Left && IsLeftStreet(otherLink, heading)) ||
						    (turnDir == MovementType.Right && IsRightStreet(otherLink, heading)))
						{
							return !otherLink.Flags.MANEUVER;
						}
					}
					return false;
			}

			throw new System.ArgumentException("GetSideLinksOfTurnType Accepts only \"MovementType.Left\" or \"MovementType.Right\".");
		}

		public bool IsLeftStreet(StreetLink streetLink, double heading)
		{
			// When a left street name is known, only links of a street with that primary name
			// qualify; otherwise any link goes on to the angle test.
			if (LeftStreetName != string.Empty && !streetLink.Street.IsNamed(LeftStreetNameDetails.PrimaryName))
			{
				return false;
			}

			// Rotates headings so the direction back along the inbound road maps to 0, then
			// compares; e.g. EntryHeading 90 gives entry 90, a link heading 0 maps to 90 and
			// ExitHeading 180 maps to 270, so 90 < 270 marks the link as left.
			var entry = (float)(360 - ((EntryHeading + 180) % 360));
			if (((heading + entry) % 360) < ((ExitHeading + entry) % 360))
			{
				return true;
			}

			return false;
		}

		public bool IsRightStreet(StreetLink streetLink, double heading)
		{
			if (RightStreetName != string.Empty && !streetLink.Street.IsNamed(RightStreetNameDetails.PrimaryName))
			{
				return false;
			}

			var entry = (float)(360 - ((EntryHeading + 180) % 360));
			// Same rotation as IsLeftStreet with the comparison reversed; a link whose rotated
			// heading equals the rotated exit heading is neither left nor right.
			if (((heading + entry) % 360) > ((ExitHeading + entry) % 360))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// A link is navigable from loc if it is two-way, one-way 'T' ending at loc, or one-way 'F'
		/// starting at loc; it must then look like a road, or allow pedestrians when the vehicle is
		/// a pedestrian.
		/// </summary>
		internal static bool LinkCanBeTraversedFromHere(StreetLink link, VehicleType type, LatLon loc)
		{
			var isNavigable = (link.Flags.DIR_TRAVEL == 'B'
								|| (link.Flags.DIR_TRAVEL == 'T' && link.LastPoint == loc)
								|| (link.Flags.DIR_TRAVEL == 'F' && link.FirstPoint == loc));

			if (!isNavigable)
			{
				return false;
			}

			return link.Flags.DoesLookLikeRoad || (type == VehicleType.Pedestrian && link.Flags.AR_PEDEST);
		}

		internal bool LinkCanBeTraversedFromHere(StreetLink link)
		{
			// Uses the routing vehicle type only when an intersection with routing and a non-zero
			// native pointer exists; otherwise VehicleType.Default.
			var type = Intersection != null
					   && Intersection.routing != null 
					   && Intersection.routing.RoutingPtr != System.IntPtr.Zero 
					? Intersection.routing.VehicleSpec.VehicleType
                    : VehicleType.Default;

			return LinkCanBeTraversedFromHere(link, type, loc);
		}

		// Tries to find a link in front of the Generic Intersection link.
		internal string GetTargetStreetName()
		{
			// Walks from outbound through at most ten links and keeps the first non-empty name not
			// on an INTERINTER or RAMP link; x drops only after the earlier conditions hold, and
			// the result is empty when none qualifies.
			string streetName = null;
			int x = 10;
			for (var dl = outbound; streetName == null && dl != null && (x-- > 0); dl = dl.Next)
			{
				var name = dl.Name;
				if (string.IsNullOrEmpty(name))
				{
					continue;
				}
				RouteFlag flags = dl.Flags;
				if (flags.INTERINTER || flags.RAMP)
				{
					continue;
				}
				streetName = name;
			}
			return streetName ?? string.Empty;
		}

		/// <summary>
		/// Counts the other links that LinkCanBeTraversedFromHere accepts for the current vehicle
		/// type.
		/// </summary>
		internal int NumberOfTraversableOtherLinks()
		{
			int otherLinkData = 0;

			foreach (var link in OtherLinks)
			{
				if (LinkCanBeTraversedFromHere(link))
				{
					otherLinkData++;
				}
			}

			return otherLinkData;
		}

		#endregion

		#region DescribeVars

		internal class DescribeVars
		{
			private enum BoolFlag
			{
				OtherIntersectionLinksAllOneWay,
				OtherIntersectionLinksAllSameName,
				OtherIntersectionLinksAllNamed,
				HasStraightAhead,
				TakingThroughLink,
			}

			/// <summary>
			/// The five BoolFlag bits packed in one byte, read and written with the same mask
			/// pattern as flags.
			/// </summary>
			private byte boolFlags;

			private byte GetFlagMask(BoolFlag bit)
			{
				return (byte)(1 << (int)bit);
			}

			public bool OtherIntersectionLinksAllOneWay
			{
				get { return (boolFlags & GetFlagMask(BoolFlag.OtherIntersectionLinksAllOneWay)) != 0; }
				set
				{
					if (value)
					{
						boolFlags |= GetFlagMask(BoolFlag.OtherIntersectionLinksAllOneWay);
					}
					else
					{
						boolFlags &= (byte)~GetFlagMask(BoolFlag.OtherIntersectionLinksAllOneWay);
					}
				}
			}

			public bool OtherIntersectionLinksAllSameName
			{
				get { return (boolFlags & GetFlagMask(BoolFlag.OtherIntersectionLinksAllSameName)) != 0; }
				set
				{
					if (value)
					{
						boolFlags |= GetFlagMask(BoolFlag.OtherIntersectionLinksAllSameName);
					}
					else
					{
						boolFlags &= (byte)~GetFlagMask(BoolFlag.OtherIntersectionLinksAllSameName);
					}
				}
			}

			public bool OtherIntersectionLinksAllNamed
			{
				get { return (boolFlags & GetFlagMask(BoolFlag.OtherIntersectionLinksAllNamed)) != 0; }
				set
				{
					if (value)
					{
						boolFlags |= GetFlagMask(BoolFlag.OtherIntersectionLinksAllNamed);
					}
					else
					{
						boolFlags &= (byte)~GetFlagMask(BoolFlag.OtherIntersectionLinksAllNamed);
					}
				}
			}

			public bool HasStraightAhead
			{
				get { return (boolFlags & GetFlagMask(BoolFlag.HasStraightAhead)) != 0; }
				set
				{
					if (value)
					{
						boolFlags |= GetFlagMask(BoolFlag.HasStraightAhead);
					}
					else
					{
						boolFlags &= (byte)~GetFlagMask(BoolFlag.HasStraightAhead);
					}
				}
			}

			/// <summary>Link is taking the through movement.</summary>
			public bool TakingThroughLink
			{
				get { return (boolFlags & GetFlagMask(BoolFlag.TakingThroughLink)) != 0; }
				set
				{
					if (value)
					{
						boolFlags |= GetFlagMask(BoolFlag.TakingThroughLink);
					}
					else
					{
						boolFlags &= (byte)~GetFlagMask(BoolFlag.TakingThroughLink);
					}
				}
			}

			///<summary>Other intersection links.</summary>
			internal List<DirectionsGenerator.IntersectionLink> OtherIntersectionLinks;

			/// <summary>
			/// Both counts start at -1, a value no real count can take.
			/// </summary>
			public int LinksWithSameNameAsCurrent = -1;
			public int LinksWithSameNameAsNext = -1;
		}

		internal DescribeVars descrVars;

		#endregion

		/// <summary>
		/// Ordinals are the bit numbers in flags, which is serialized as a number, so inserting or
		/// reordering members shifts what stored values mean.
		/// </summary>
		private enum Bits
		{
			SideStreetDivider,
			HasOtherSameName,
			TurnLeft,
			TurnRight,
			EnterStreetFreeway,
			ExitStreetFreeway,
			EndOfStreet,
			ChangesName,
			Hasleft,
			Hasright,
			IsIllegal,
			RealTurn,
			MultiDigitToSingleDigitStreetLink,
		}
	}
}
