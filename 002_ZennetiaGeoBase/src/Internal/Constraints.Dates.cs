using System;

namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// A time constraint on chosen days of the week, between two times of day. One 3-byte block:
	/// bit 23 ExcludeDate, bits 16-22 the days (Sunday at bit 22 down to Saturday at bit 16, as
	/// DayMaskCondition.DaysOfWeekFlag numbers them), bits 8-14 start time, bits 0-6 end time, as
	/// the routing marshaller reads a DayMask block.
	/// </summary>
	[Unobfuscated]
	public struct DayMaskConstraint
	{
		private static readonly BitSection __excludeDateSection = new Bit(23);
		private static readonly BitSection __startTimeSection = new BitSection(8, 7);
		private static readonly BitSection __endTimeSection = new BitSection(0, 7);

		public bool ExcludeDate;
		/// <summary>Sunday first.</summary>
		public bool[] Days;
		public int StartTime, EndTime;

		public DayMaskConstraint(int blockValue)
		{
			ExcludeDate = BitUtil.GetBoolSection(blockValue, __excludeDateSection);
			Days = new bool[7];
			for (int i = 0; i < Days.Length; i++)
				Days[i] = BitUtil.GetBoolSection(blockValue, new Bit(22 - i));
			StartTime = BitUtil.GetSection(blockValue, __startTimeSection);
			EndTime = BitUtil.GetSection(blockValue, __endTimeSection);
		}
	}

	/// <summary>
	/// A time constraint from one date to another, between two times of day.
	/// </summary>
	[Unobfuscated]
	public struct DateRangeConstraint
	{
		public bool ExcludeDate;
		public int StartYear, StartMonth, StartDay, StartTime, EndYear, EndMonth, EndDay, EndTime;

		public DateRangeConstraint(int startBlockValue, int endBlockValue)
		{
			throw new NotImplementedException("issue 8");
		}
	}
}
