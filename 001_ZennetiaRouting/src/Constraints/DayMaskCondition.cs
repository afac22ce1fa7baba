/*
 * Condition holding a daily time window and the weekdays it applies to. Description joins the
 * name, start time, end time and mask.
 */
using System;

namespace Zennetia.Routing.Constraints
{
	public struct DayMaskCondition : IConstraintCondition
	{
		public DayMaskCondition(TimeSpan startTime, TimeSpan endTime, DaysOfWeekFlag dayMask)
			: this()
		{
			DayMask = dayMask;
			StartTime = startTime;
			EndTime = endTime;
		}

		public DaysOfWeekFlag DayMask { get; private set; }
		public TimeSpan StartTime { get; private set; }
		public TimeSpan EndTime { get; private set; }

		public string Name { get { return "Day Mask"; } }

		public string Description
		{
			get { return string.Format("{0} {1} {2} {3}", Name, StartTime, EndTime, DayMask); }
		}

		/// <summary>
		/// One bit per day, Sunday highest (0x40) down to Saturday lowest (0x01). All is 0x7F, the
		/// OR of all seven days.
		/// </summary>
		[Flags]
		public enum DaysOfWeekFlag
		{
			None = 0,
			Sunday = 0x0040,
			Monday = 0x0020,
			Tuesday = 0x0010,
			Wednesday = 0x0008,
			Thursday = 0x0004,
			Friday = 0x0002,
			Saturday = 0x0001,
			All = 0x007F
		}
	}
}
