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
	/// A time constraint from one date to another, between two times of day. The start and the end
	/// each take a 4-byte block: the year after 2000 in bits 24-30, then DayOfMonthOfYearConstraint's
	/// layout (day bits 16-21, month bits 8-15, time bits 0-7). ExcludeDate is bit 31 of the start
	/// block only.
	/// </summary>
	[Unobfuscated]
	public struct DateRangeConstraint
	{
		private const int __firstYear = 2000;
		private static readonly BitSection __excludeDateSection = new Bit(31);
		private static readonly BitSection __yearSection = new BitSection(24, 7);
		private static readonly BitSection __daySection = new BitSection(16, 6);
		private static readonly BitSection __monthSection = new BitSection(8, 8);
		private static readonly BitSection __timeSection = new BitSection(0, 8);

		public bool ExcludeDate;
		public int StartYear, StartMonth, StartDay, StartTime, EndYear, EndMonth, EndDay, EndTime;

		public DateRangeConstraint(int startBlockValue, int endBlockValue)
		{
			ExcludeDate = BitUtil.GetBoolSection(startBlockValue, __excludeDateSection);
			StartYear = __firstYear + BitUtil.GetSection(startBlockValue, __yearSection);
			StartMonth = BitUtil.GetSection(startBlockValue, __monthSection);
			StartDay = BitUtil.GetSection(startBlockValue, __daySection);
			StartTime = BitUtil.GetSection(startBlockValue, __timeSection);
			EndYear = __firstYear + BitUtil.GetSection(endBlockValue, __yearSection);
			EndMonth = BitUtil.GetSection(endBlockValue, __monthSection);
			EndDay = BitUtil.GetSection(endBlockValue, __daySection);
			EndTime = BitUtil.GetSection(endBlockValue, __timeSection);
		}
	}
}
