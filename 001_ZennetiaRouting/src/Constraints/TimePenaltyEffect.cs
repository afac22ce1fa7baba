/*
 * Effect carrying a time penalty, described in total minutes, with value equality on that span.
 */
using System;

namespace Zennetia.Routing.Constraints
{
	public struct TimePenaltyEffect : IConstraintEffect
	{
		public TimePenaltyEffect(TimeSpan timePenalty)
			: this()
		{
			TimePenalty = timePenalty;
		}

		public TimeSpan TimePenalty { get; private set; }

		public string Description
		{
			// TotalMinutes keeps fractions, so a 90-second penalty prints as 1.5 minutes.
			get { return string.Format("Time Penalty: {0} minutes", TimePenalty.TotalMinutes); }
		}

		public override bool Equals(object obj)
		{
			if (null == obj || GetType() != obj.GetType())
				return false;

			return Equals((TimePenaltyEffect)obj);
		}

		public bool Equals(TimePenaltyEffect obj)
		{
			if (null == (object)obj)
				return false;

			// The static object.Equals compares the two TimeSpans by their tick counts.
			return Equals(TimePenalty, obj.TimePenalty);
		}

		public override int GetHashCode()
		{
			return TimePenalty.GetHashCode();
		}
	}
}
