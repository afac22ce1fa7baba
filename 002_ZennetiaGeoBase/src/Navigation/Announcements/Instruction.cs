/*
 * Builds spoken navigation announcements from route events. AnnouncementGenerator.GetInstruction
 * fills a fresh Instruction from a NavigationEvent, picking its type, distance and traffic
 * qualifier from the event's distance, travel time and direction type. Instruction then derives
 * display values from its Event: a rounded distance string, a ramp number, highway names and a
 * phrase key. CreatePlayItem wraps the result in an Announcer.PlayItem. In the two-event form, a
 * container instruction holds the two events as FirstChild and SecondChild. Subclasses supply
 * CreateInstruction, InstructionString and the bell, click and double texts.
 */
using System;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Navigation.Announcements
{
	[Unobfuscated, Preserve(AllMembers=true)]
	public abstract class Instruction
	{
		public InstructionType type;
		/// <summary>
		/// Stays null when no distance should be spoken; GetInstruction sets it only in the cases
		/// it chooses.
		/// </summary>
		public int? dist;
		public DirectionQualifier? qualifier;
		public UnitSystem units;
		public NavigationEvent Event;
		/// <summary>
		/// Set only on the container built by the two-event CreatePlayItem, holding the first and
		/// second events; either may be null when GetInstruction rejects its event.
		/// </summary>
		public Instruction FirstChild;
		public Instruction SecondChild;
		/// <summary>
		/// 1 or 2 for the children of a double announcement, 0 for a single one.
		/// </summary>
		public int InstructionNumber;

		public Instruction() {}
		
		/// <summary>
		/// Copies the announcement data but not FirstChild, SecondChild or InstructionNumber, so a
		/// clone of a container has no children.
		/// </summary>
		public Instruction(Instruction clone)
		{
			type = clone.type;
			dist = clone.dist;
			qualifier = clone.qualifier;
			Event = clone.Event;
			units = clone.units;
		}

		public abstract Instruction Clone();

		/// <summary>
		/// Exit number of a ramp movement when it is digits with at most one trailing letter, e.g.
		/// "12B" gives "12B" and "12 B" gives null; any other movement gives an empty string to
		/// match, so null.
		/// </summary>
		public string RampNumber
		{
			get
			{
				var regex = new Regex(@"^(?<num>[0-9]+)(?<letter>[a-z])?$", RegexOptions.IgnoreCase);
				var ramp = string.Empty;
				var ffRampMovement = Event.Dir as FFRampMovement;
				if (ffRampMovement != null)
				{
					ramp = ffRampMovement.ExitNumber;
				}
				else
				{
					var fsRampMovement = Event.Dir as FSRampMovement;
					if (fsRampMovement != null)
					{
						ramp = fsRampMovement.ExitNumber;
					}
				}
		
				var match = regex.Match(ramp);
				if (match.Success)
				{
					var result = match.Groups["num"].Value;
					if (match.Groups["letter"].Success)
					{
						result += match.Groups["letter"].Value;
					}
					return result;
				}
				return null;
			}
		}
		/// <summary>
		/// Any null along Event.Dir.Dir.LastLink raises NullReferenceException, which is caught and
		/// reported as null, the same result as for an off-street link.
		/// </summary>
		public AddressEx.NameDesc[] HighwayNames
		{
			get
			{
				try
				{
					return !Event.Dir.Dir.LastLink.OffStreet ?
						ArrayUtils.ConvertAll<string, AddressEx.NameDesc>(Event.Dir.Dir.LastLink.DetailedStreetName.HighwayNames, name => new AddressEx.NameDesc{ Name = name } ) :
						null;
				}
				catch(NullReferenceException)
				{
					return null;
				}
			}
		}
		
		[Unobfuscated]
		public abstract LazyString InstructionString { get; }
		
		internal Direction Dir { get { return Event.Dir; } }
		public TurnDirection TurnDirection { get { return Event.TurnDirection; } }
		public int Number { get { return Event.Number; } }

		/// <summary>
		/// Formats the remaining distance for speech in the instruction's unit system; any other
		/// unit system gives an empty string.
		/// </summary>
		public string Distance
		{
			get
			{
				var dist = (int)Event.GetDistance(DistanceUnit.METERS);
				switch (units)
				{
				case UnitSystem.Metric:
					//Round to nearest 10
					dist = ((dist + 5) / 10) * 10;
					if (dist < 200)
						return string.Format("{0} m", dist);

					//Round to nearest 100;
					dist = ((dist + 50) / 100) * 100;
					if (dist < 1000)
						return string.Format("{0} m", dist);

					if (dist <= 20 * 1000)
					{
						var km = dist / 1000;
						// The hundreds digit gives one decimal place up to 20 km; beyond that,
						// whole kilometres.
						var m = (dist / 100) % 10;
						if (m != 0)
							return string.Format("{0}.{1} km", km, m);
						else
							return string.Format("{0} km", km);
					}

					return string.Format("{0} km", dist / 1000);
				case UnitSystem.ImperialYards:
				case UnitSystem.ImperialFeet:
					// MathUtil.ConvertUnits converts the metre count to radians before
					// DistanceFormatter.Format renders it in the imperial unit system.
					var distStr = DistanceFormatter.Format(MathUtil.ConvertUnits(dist, DistanceUnit.METERS, DistanceUnit.RADIANS), units);
					// Quarter-mile fractions are spoken as they are; every other result is
					// expected as a number, a space, then a unit.
					if (distStr == "1/4 mi" || distStr == "1/2 mi" || distStr == "3/4 mi")
						return distStr;

					var split = distStr.Split(' ');
					var distVal = double.Parse(split[0]);

					if (split[1][0] == 'm')
					{
						// Miles are cut, not rounded, to one decimal, e.g. 2.37 gives 3 tenths and
						// "2.3 mi".
						var tenths = (int)((distVal - (int)distVal) * 10);
						if (tenths == 0)
							return string.Format("{0} mi", (int)distVal);
						else
							return string.Format("{0}.{1} mi", (int)distVal, tenths);
					}

					if (units == UnitSystem.ImperialFeet)
						return distVal > 100 ? string.Format("{0} ft", (int)(distVal / 100) * 100)
							: string.Format("{0} ft", (int)distVal);
					else
						return distVal > 100 ? string.Format("{0} yd", (int)(distVal / 100) * 100)
							: string.Format("{0} yd", (int)distVal);
				}
				return string.Empty;
			}
		}
		public string TargetStreet { get { return Event.TargetStreet; } }
		public virtual string PrimaryTargetStreet { get { return Event.PrimaryTargetStreet; } }

		/// <summary>
		/// Maps an instruction type to its phrase key, or an empty string for an unlisted type. Two
		/// types choose between keys: DestDirDist drops the distance form when the metric distance
		/// rounds below 10 m, and TurnAP uses the continue key when there is no turn direction.
		/// </summary>
		protected string GetPhrase(InstructionType type)
		{
			var result = string.Empty;

			switch (type)
			{
			case InstructionType.ReachedDest:			result = "gb_arrived"; break;
			case InstructionType.ContinueDist:			result = "gb_continue_dist"; break;
			case InstructionType.Departing:				result = "gb_departing"; break;
			case InstructionType.DepartingAP:			result = "gb_departing_AP"; break;
			case InstructionType.DestInDist:			result = "gb_destination_dist"; break;
			case InstructionType.DestDirDist:			result =  AnnouncementGenerator.CanSayDistance((int)Event.GetDistance(DistanceUnit.METERS), UnitSystem.Metric) ? "gb_destination_dir_dist" : "gb_destination_dir"; break;
			case InstructionType.Turn:					result = "gb_turn"; break;
			case InstructionType.TurnAP:				result = TurnDirection == TurnDirection.None ? "gb_continue_AP" : "gb_turn_AP"; break;
			case InstructionType.KeepLane:				result = "gb_keep_lane_dir"; break;
			case InstructionType.ContinueDir:			result = "gb_continue_compass_point"; break;
			case InstructionType.RoundaboutNthExit:		result = "gb_roundabout_exit"; break;
			case InstructionType.TakeNthExit:			result = "gb_ordinal_exit"; break;
			case InstructionType.TakeExitN:				result = "gb_take_exit_id"; break;
			case InstructionType.TakeTheFreeway:		result = "gb_take_road"; break;
			case InstructionType.TakeTheExit:			result = "gb_take_the_exit"; break;
			case InstructionType.TakeTheRamp:			result = "gb_take_ramp"; break;
			case InstructionType.UTurn:					result = "gb_u_turn"; break;
			}
			return result;
		}
	}

	abstract class AnnouncementGenerator
	{
		abstract internal LazyString GetBellAnnouncement();

		abstract internal LazyString GetClickAnnouncement();

		abstract protected LazyString GetDoubleAnnouncement(Instruction instruction);

		internal abstract Instruction CreateInstruction();

		/// <summary>
		/// Both children get fresh instructions from CreateInstruction, numbered 1 and 2, and
		/// GetDoubleAnnouncement turns the container into one text.
		/// </summary>
		internal Announcer.PlayItem CreatePlayItem(NavigationEvent mvmt, bool playDist, NavigationEvent mvmt2, bool playDist2, int maxAnnouncementDistanceMeters, UnitSystem units)
		{
			var instruction = CreateInstruction();
			instruction.FirstChild = GetInstruction(mvmt, playDist, 1, maxAnnouncementDistanceMeters, units, CreateInstruction());
			instruction.SecondChild = GetInstruction(mvmt2, playDist2, 2, maxAnnouncementDistanceMeters, units, CreateInstruction());
			var announcement = GetDoubleAnnouncement(instruction);
			
			return new Announcer.PlayItem
			{
				Text = announcement
			};
		}

		/// <summary>
		/// Fills instr in place and returns it, or returns null for ferry events and when no type
		/// was chosen. The distance is read only when playDist is set. playBefore marks an event
		/// beyond maxAnnouncementDistance, which is then announced as a plain ContinueDist.
		/// </summary>
		internal static Instruction GetInstruction(NavigationEvent mvmt, bool playDist, int instructionNumber,
			int maxAnnouncementDistance, UnitSystem units, Instruction instr)
		{
			// Never announce ferries for now
			if (mvmt.DirectionType == DirectionType.TakeFerry ||
				mvmt.DirectionType == DirectionType.DisembarkFerry)
				return null;
			
			instr.units = units;
			instr.Event = mvmt;
			instr.InstructionNumber = instructionNumber;

			int? dist = null;
			var playBefore = false;


			if (playDist)
			{
				dist = (int)mvmt.GetDistance(DistanceUnit.METERS);
				playBefore = dist > maxAnnouncementDistance;
			}

			if (mvmt.DirectionType == DirectionType.Destination)
			{
				if (playBefore)
					instr.type = InstructionType.ContinueDist;
				else if (mvmt.TurnDirection != TurnDirection.None)
					instr.type = InstructionType.DestDirDist;
				else
					instr.type = InstructionType.DestInDist;

				// Only distances over 100 m are attached to destination instructions.
				if(dist != null && dist > 100)
					instr.dist = dist;

				return instr;
			}

			// Departures more than 30 m away are announced as a turn, with dist still null unless
			// playDist was set. Nearer ones use the departing phrase when the route stop has a
			// description, otherwise the compass-point continue.
			if (mvmt.Dir is Movement && mvmt.Dir.Dir is DepartureMovementEvent)
			{
				var moveDir = mvmt.Dir as Movement;
				if (mvmt.GetDistance(DistanceUnit.METERS) > 30)
				{
					instr.type = (moveDir != null && moveDir.JustOffStreetAP) ? InstructionType.TurnAP : InstructionType.Turn;
					instr.dist = dist;
					return instr;
				}

				if (IsDepartureWithDescription(mvmt))
					instr.type = (moveDir.JustOffStreetAP) ? InstructionType.DepartingAP : InstructionType.Departing;
				else
					instr.type = InstructionType.ContinueDir;

				return instr;
			}

			var playedDist = false;

			#region Turns/Intersection announcements
			if (playDist && dist != null && dist > 0)
			{
				// If far away from the intersection
				if (dist > 800 ||
					(mvmt.Time.TotalSeconds > 80) ||
					((dist > 200 || mvmt.Time.TotalSeconds > 20) && mvmt.DirectionQualifier == DirectionQualifier.None))
				{
					// Just say the distance to intersection
					instr.dist = dist;
					playedDist = true;
					if(playBefore)
					{
						instr.type = InstructionType.ContinueDist;
						return instr;
					}
				}
				else if (dist >= 100 && mvmt.DirectionQualifier == DirectionQualifier.None &&
						mvmt.Number > 1 &&
						(mvmt.DirectionType == DirectionType.Turn || mvmt.DirectionType == DirectionType.Bear ||
							mvmt.DirectionType == DirectionType.Sharp))
				{
					// If there are 2 turns close together ...
					// ... This can happen in the city
					instr.dist = dist;
					playedDist = true;
					if(playBefore)
					{
						instr.type = InstructionType.ContinueDist;
						return instr;
					}
				}
			}

			// Distance to a new Traffic control
			if (!playedDist && dist != null && dist > 100)
			{
				switch (mvmt.DirectionQualifier)
				{
				case DirectionQualifier.TrafficLights:
					instr.qualifier = DirectionQualifier.TrafficLights;
					break;
				case DirectionQualifier.EndOfStreet:
					instr.qualifier = DirectionQualifier.EndOfStreet;
					break;
				}
			}
			
			switch(mvmt.DirectionType)
			{
			case DirectionType.Turn:
			case DirectionType.Bear:
			case DirectionType.Sharp:
				var moveDir = mvmt.Dir as Movement;
				instr.type = (moveDir != null && moveDir.JustOffStreetAP) ? InstructionType.TurnAP : InstructionType.Turn;
				break;
			case DirectionType.GetInLane:
				instr.type = InstructionType.KeepLane;
				break;
			// Within 100 m of a roundabout exit the ordinal-exit phrase is used; with no distance
			// or farther away, the roundabout phrase.
			case DirectionType.RbExit:
				instr.type =
					dist == null || dist > 100
						? InstructionType.RoundaboutNthExit
						: InstructionType.TakeNthExit;
				break;
			case DirectionType.FwEnter:
				instr.type = InstructionType.TakeTheFreeway;
				break;
			case DirectionType.FwExit:
				string ramp, letter;
				instr.type = (HasRampNumber(mvmt, out ramp, out letter))
					? InstructionType.TakeExitN
					: InstructionType.TakeTheExit;
				break;
			case DirectionType.FwChange:
				if (HasRampNumber(mvmt, out ramp, out letter))
				{
					instr.type = InstructionType.TakeExitN;
				}
				else
				{
					instr.type = InstructionType.TakeTheRamp;
				}
				break;
			case DirectionType.UTurn:
				instr.type = InstructionType.UTurn;
				break;
			}
			#endregion

			// Direction types not listed above leave the type unchanged, and only a None type
			// yields null.
			return instr.type != InstructionType.None ? instr : null;
		}

		private static bool IsDepartureWithDescription(NavigationEvent mvmt)
		{
			return mvmt.Dir.IsDeparture &&
				!string.IsNullOrEmpty((mvmt.Dir as DepartureMovement).RouteStop.Description);
		}

		/// <summary>
		/// Metric distances are first rounded to the nearest 10, so 4 m gives 0 and false while 5 m
		/// gives 10 and true; other units compare the raw value.
		/// </summary>
		internal static bool CanSayDistance(int dist, UnitSystem units)
		{
			if(units == UnitSystem.Metric)
				dist = (((dist + 5)/10)*10);
			return dist >= 10;
		}

		/// <summary>
		/// Same exit-number parse as Instruction.RampNumber, but returns the letter separately,
		/// e.g. "23a" gives number "23" and letter "a".
		/// </summary>
		private static bool HasRampNumber(NavigationEvent mvmt, out string number, out string letter)
		{
			var regex = new Regex(@"^(?<num>[0-9]+)(?<letter>[a-z])?$", RegexOptions.IgnoreCase);
			var ramp = string.Empty;
			var ffRampMovement = mvmt.Dir as FFRampMovement;
			if (ffRampMovement != null)
			{
				ramp = ffRampMovement.ExitNumber;
			}
			else
			{
				var fsRampMovement = mvmt.Dir as FSRampMovement;
				if (fsRampMovement != null)
				{
					ramp = fsRampMovement.ExitNumber;
				}
			}
	
			var match = regex.Match(ramp);
			if (match.Success)
			{
				number = match.Groups["num"].Value;

				letter = match.Groups["letter"].Success ? match.Groups["letter"].Value : null;
			}
			else
			{
				number = null;
				letter = null;
			}
			return match.Success;
		}

		private LazyString GetMovementString(NavigationEvent mvmt, bool playDist, 
			int maxAnnouncementDistanceMeters, UnitSystem units)
		{
			// Single announcements use instruction number 0, and a rejected event gives an empty
			// LazyString.
			var instruction = GetInstruction(mvmt, playDist, 0, maxAnnouncementDistanceMeters, units, CreateInstruction());
			return instruction == null ? LazyString.Empty : instruction.InstructionString;
		}

		internal Announcer.PlayItem CreatePlayItem(NavigationEvent mvmt, bool playDist, int maxAnnouncementDistanceMeters, UnitSystem units)
		{
			var text = GetMovementString(mvmt, playDist, maxAnnouncementDistanceMeters, units);

			return new Announcer.PlayItem
			{
				Text = text
			};
		}

		internal Announcer.PlayItem CreatePlayItem(string tag)
		{
			return new Announcer.PlayItem
			{
				Text = new LazyString(tag)
			};
		}
	}
}
