/*
 * Describes one routing constraint: a starting link, the chain of links after it, a speed, a time
 * penalty, start and end locations, and a list of condition blocks. IsPreferred scans the
 * condition blocks, and ToString builds a readable summary. ToString hands each condition block to
 * a matching formatter, which decodes the raw value through a constraint type and renders its time
 * window with TimeBytesToString. Date range, day-of-week-of-year and day-of-month-of-year
 * conditions each span two consecutive blocks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing {
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class ConstraintLinks{
		[Serialize] public ulong fromLinkId;
		[Serialize] public uint milesPerHour;
		[Serialize][OptionalMember] public TimeSpan TimePenalty;
		[Serialize] public ulong[] links;
		[Serialize] public LatLon startLocation;
		[Serialize] public LatLon endLocation;
		[Serialize] public ConditionBlock[] conditions;
		[Serialize(StartAtVersion = "4.11.0.0")][OptionalMember] public bool IsDynamic;
		/// <summary>
		/// Not marked for serialization and set only by the full constructor; read only by ToString
		/// to add the RoadEdit entry.
		/// </summary>
		bool IsRoadEdit;
		public ConstraintLinks() { } // keep a default constructor to allow JSON serialization.

		/// <summary>
		/// The penalty arrives in hundredths of a second, and the conditions list is copied into
		/// the serialized array.
		/// </summary>
		public ConstraintLinks(ulong fromLinkId, uint milesPerHour, uint penaltyCentiseconds, ulong[] links, bool isDynamic, bool isRoadEdit, LatLon startLocation, LatLon endLocation, List<ConditionBlock> conditions) {
			this.fromLinkId = fromLinkId;
			this.milesPerHour = milesPerHour;
			this.links = links;
			this.startLocation = startLocation;
			this.endLocation = endLocation;
			this.conditions = conditions.ToArray();
			// Dividing by 100.0 rather than 100 keeps the fraction, so 250 centiseconds becomes
			// 2.5 seconds instead of 2.
			TimePenalty = TimeSpan.FromSeconds(penaltyCentiseconds / 100.0);
			IsDynamic = isDynamic;
			IsRoadEdit = isRoadEdit;
		}

		/// <summary>
		/// Returns true as soon as any block has the PreferredRoute type; an empty conditions array
		/// gives false.
		/// </summary>
		public bool IsPreferred(){
			foreach (ConditionBlock block in conditions){
				if (block.blockType == ConstraintBlockType.PreferredRoute){
					return true;
				}
			}
			return false;
		}

		public override string ToString(){
			
			var sb = new StringBuilder("Start Link Id: " + fromLinkId + ", ");
			
			foreach (var l in links){
				sb.Append("->" + l);
			}
			// The separator after the link chain is written only when at least one link was
			// appended.
			if (links.Length > 0){
				sb.Append(", ");
			}
				
			sb.Append("Speed: " + milesPerHour + "mph, ");

			// The end location is shown only when the chain has more than one link.
			if (links.Length > 1){
				sb.Append("End Location: (" + endLocation + "), ");		
			}

			if (IsRoadEdit){
				sb.Append("RoadEdit: true, ");
			}
			
			sb.Append("Conditions: {");
			
			// The loop index is advanced inside some cases, so the loop does not always step one
			// block at a time.
			for (int i = 0; i < conditions.Length; i++){
				sb.Append(conditions[i].blockType + ": ");

				switch (conditions[i].blockType){
					case ConstraintBlockType.VehicleType:
							sb.Append((VehicleType)conditions[i].blockValue);
							break;
						case ConstraintBlockType.DayMask:
							{
							  sb.Append(GetDayMaskString(conditions[i].blockValue));
							}
							break;
						case ConstraintBlockType.DateRange:
							{
							  // A date range is stored across this block and the next; the extra
							  // i++ consumes the second block so it is not printed as an entry of
							  // its own.
							  sb.Append(GetDateRangeString(conditions[i].blockValue, conditions[i + 1].blockValue));
							  i++;
							}
							break;
						case ConstraintBlockType.DayOfMonth:
							{
							  sb.Append(GetDayOfMonthString(conditions[i].blockValue));
							}
							break;
						case ConstraintBlockType.WeekOfMonth:
							{
							  sb.Append(GetWeekOfMonthString(conditions[i].blockValue));
							}
							break;
						case ConstraintBlockType.DayOfWeekOfYear:
							{
							  sb.Append(GetDayOfWeekOfYearString(conditions[i].blockValue, conditions[i + 1].blockValue));
							  i++;
							}
							break;
						case ConstraintBlockType.DayOfWeekOfMonth:
							{
							  sb.Append(GetDayOfWeekOfMonthString(conditions[i].blockValue));
							}
							break;
						case ConstraintBlockType.MonthOfYear:
							{
							  sb.Append(GetMonthOfYearString(conditions[i].blockValue));
							}
							break;
						case ConstraintBlockType.DayOfMonthOfYear:
							{
							  sb.Append(GetDayOfMonthOfYearString(conditions[i].blockValue, conditions[i + 1].blockValue));
							  i++;
							}
							break;
						case ConstraintBlockType.CustomRoutingAccessKey:
							{
							  // The single key is wrapped in a one-element array for the Route
							  // helper, and its first result is used.
							  sb.Append(Route.ConvertCustomRoutingAccessKeysToStrings(new[]{ (uint)conditions[i].blockValue })[0]);
							}
							break;
						default:
							{
							  // Block types without a formatter print their raw integer value.
							  sb.Append(conditions[i].blockValue);
							}
							break;
					
				}
				
				// Because i may already have been advanced past a paired block, this check uses
				// the advanced index, so no comma follows the last entry.
				if (i < conditions.Length -1){
					sb.Append(", ");
				}
				
				
			}
			
			sb.Append("}");
			
			return sb.ToString();
		}

		/// <summary>
		/// Decodes a two-block condition into a start and end month/day with a time window, using
		/// three-letter month names.
		/// </summary>
		string GetDayOfMonthOfYearString(int startBlockValue, int endBlockValue){
			var constraint = new DayOfMonthOfYearConstraint(startBlockValue, endBlockValue);

			string returnString = constraint.ExcludeDate ? "Excluding " : string.Empty;

			var months = new List<string>(new[]{ "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" });
			int startMonth = constraint.StartMonth;
			int endMonth = constraint.EndMonth;

			// FromEnd counts months back from December, so StartMonth 1 maps to 13 - 1 = 12 (Dec)
			// and StartMonth 12 maps to 1 (Jan).
			if (constraint.FromEnd){
				startMonth = 13 - constraint.StartMonth;
				endMonth = 13 - constraint.EndMonth;
			}

			string times = TimeBytesToString(constraint.StartTime, constraint.EndTime);

			// Months are 1-based, so month 3 reads months[2], which is "Mar".
			return returnString + months[startMonth - 1] + " " + constraint.StartDay + "-" + months[endMonth - 1] + " " + constraint.EndDay + " " + times;
		}

		string GetMonthOfYearString(int blockValue){
			var constraint = new MonthOfYearConstraint(blockValue);

			string returnString = constraint.ExcludeDate ? "Excluding " : string.Empty;

			var months = new List<string>(new[]{ "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" });
			int startMonth = constraint.StartMonth;
			int endMonth = constraint.EndMonth;

			if (constraint.FromEnd){
				startMonth = 13 - startMonth;
				endMonth = 13 - endMonth;
			}

			string times = TimeBytesToString(constraint.StartTime, constraint.EndTime);

			return returnString + months[startMonth - 1] + "-" + months[endMonth - 1] + " " + times;
		}

		string GetDayOfWeekOfMonthString(int blockValue){
			var constraint = new DayOfWeekOfMonthConstraint(blockValue);

			string returnString = constraint.ExcludeDate ? "Excluding " : string.Empty;
			string fromEnd = constraint.FromEnd ? "From End " : string.Empty;

			var days = new List<string>(new[]{ "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" });
			string times = TimeBytesToString(constraint.StartTime, constraint.EndTime);

			// Day numbers are 1-based starting at Sunday, so StartDay 2 prints "Mon".
			return returnString + fromEnd + days[constraint.StartDay - 1] + " week " + constraint.StartWeek + "-" + days[constraint.EndDay - 1] + " week " + constraint.EndWeek + " " + times;
		}

		string GetDayOfWeekOfYearString(int startBlockValue, int endBlockValue){
			var constraint = new DayOfWeekOfYearConstraint(startBlockValue, endBlockValue);
			string returnString = constraint.ExcludeDate ? "Excluding " : string.Empty;
			var days = new List<string>(new[]{ "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" });
			string times = TimeBytesToString(constraint.StartTime, constraint.EndTime);

			// Unlike the week-of-month form, this formatter has no FromEnd prefix.
			return returnString + days[constraint.StartDay - 1] + " week " + constraint.StartWeek + "-" + days[constraint.EndDay - 1] + " week " + constraint.EndWeek + " " + times;
		}

		string GetWeekOfMonthString(int blockValue){
			var constraint = new WeekOfMonthConstraint(blockValue);
			string returnString = constraint.ExcludeDate ? "Excluding " : string.Empty;
			string fromEnd = constraint.FromEnd ? "From End " : string.Empty;

			string times = TimeBytesToString(constraint.StartTime, constraint.EndTime);

			// Prints only week numbers and the time window, with no day names.
			return returnString + fromEnd + "Weeks " + constraint.StartWeek + "-" + constraint.EndWeek + " " + times;
		}

		string GetDayOfMonthString(int blockValue){
			var constraint = new DayOfMonthConstraint(blockValue);
			string returnString = constraint.ExcludeDate ? "Excluding " : string.Empty;
			string times = TimeBytesToString(constraint.StartTime, constraint.EndTime);

			return returnString + constraint.StartDay + " to " + constraint.EndDay + " " + times;
		}


		string GetDateRangeString(int startBlockValue, int endBlockValue){
			var constraint = new DateRangeConstraint(startBlockValue, endBlockValue);
			string returnString = constraint.ExcludeDate ? "Excluding " : string.Empty;
			// DateTime throws ArgumentOutOfRangeException if the decoded year, month or day is not
			// a valid date, and ToShortDateString follows the current culture.
			var startDate = new DateTime(constraint.StartYear, constraint.StartMonth, constraint.StartDay);
			var endDate = new DateTime(constraint.EndYear, constraint.EndMonth, constraint.EndDay);
			string times = TimeBytesToString(constraint.StartTime, constraint.EndTime);

			return returnString + startDate.ToShortDateString() + " - " + endDate.ToShortDateString() + " " + times;
		}

		string GetDayMaskString(int blockValue){
			var constraint = new DayMaskConstraint(blockValue);
			var returnString = string.Empty;
			if (constraint.ExcludeDate){
				returnString += "Excluding ";
			}

			string[] days = {"Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat"};
			// Days[0] is Sunday through Days[6] Saturday; selected names are joined with no
			// separator, so Monday and Wednesday give "MonWed".
			for (int i = 0; i < 7; i++){
				if (constraint.Days[i]){
					returnString += days[i];
				}
			}
			returnString += " " + TimeBytesToString(constraint.StartTime, constraint.EndTime);

			return returnString;
		}

		/// <summary>
		/// Each time value counts 15-minute steps from midnight: start 34 gives 510 minutes,
		/// printed as 08:30, and end 96 gives 1440 minutes, printed as 24:00.
		/// </summary>
		string TimeBytesToString(int start, int end){
			int startHours = (start*15)/60;
			int startMinutes = (start*15)%60;
			int endHours = (end*15)/60;
			int endMinutes = (end*15)%60;

			var startTime = string.Format("{0:D2}:{1:D2}", startHours, startMinutes);
			var endTime = string.Format("{0:D2}:{1:D2}", endHours, endMinutes);

			return startTime + "-" + endTime;
		}
	}
}
