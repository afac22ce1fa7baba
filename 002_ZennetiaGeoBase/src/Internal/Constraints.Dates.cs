using System;

namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// A time constraint on chosen days of the week, between two times of day.
	/// </summary>
	[Unobfuscated]
	public struct DayMaskConstraint
	{
		public bool ExcludeDate;
		/// <summary>Sunday first.</summary>
		public bool[] Days;
		public int StartTime, EndTime;

		public DayMaskConstraint(int blockValue)
		{
			throw new NotImplementedException("issue 8");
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
