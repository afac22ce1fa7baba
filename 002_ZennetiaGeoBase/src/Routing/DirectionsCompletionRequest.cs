/*
 * Decides how far direction generation should run: over the whole route, or only until a time or
 * distance budget is used up. Continue is asked per link or per movement and compares the
 * cumulative cost at its end with the budget. When both budgets are non-negative, the seconds
 * budget takes precedence over meters. Equals and GetHashCode cover all four fields, so requests
 * with equal fields compare and hash alike.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	[JSONSerializable]
	public class DirectionsCompletionRequest
	{
		[Serialize]
		public bool FullRoute;

		[Serialize]
		public bool CalculateOneMoreDirection;

		[Serialize]
		public double SecondsThroughRoute;

		[Serialize]
		public double MetersThroughRoute;

		/// <summary>
		/// Shared request that makes Continue return true for every link.
		/// </summary>
		public static readonly DirectionsCompletionRequest Full =
			new DirectionsCompletionRequest(true, false, -1, -1);

		internal const string UsageMessage =
			"At least one of FullRoute or TimeThroughRoute >= 0 or DistanceThroughRoute >= 0 must be true.";

		/// <summary>
		/// Leaves FullRoute false and both budgets 0, so Continue compares against a seconds budget
		/// of 0 and returns false unless the link or movement is null.
		/// </summary>
		internal DirectionsCompletionRequest()
		{
		}

		/// <summary>
		/// A value of -1 marks a budget as unset; a non-full request needs at least one
		/// non-negative budget, so (false) alone throws, while (false, false, 30) is valid.
		/// </summary>
		internal DirectionsCompletionRequest(bool fullRoute, bool calculateOneMoreDirection = false,
		                                     double secondsThroughRoute = -1, double metersThroughRoute = -1)
		{
			FullRoute = fullRoute;
			CalculateOneMoreDirection = calculateOneMoreDirection;
			SecondsThroughRoute = secondsThroughRoute;
			MetersThroughRoute = metersThroughRoute;

			// A full request skips budget validation entirely.
			if (FullRoute)
			{
				return;
			}

			if (SecondsThroughRoute < 0 && MetersThroughRoute < 0)
			{
				throw new ArgumentException(UsageMessage);
			}
		}

		public bool Continue(DirectionLink currentLink, Movement currentMovement)
		{
			if (FullRoute)
			{
				return true;
			}

			// Selects which cost component is compared, so the checks below need not know whether
			// time or distance is in use.
			Func<LinkCost, uint> getComponentFromCost;
			double targetComponent = 0;

			if (SecondsThroughRoute >= 0)
			{
				getComponentFromCost = cost => cost.Time;
				// The cost's Time is compared against seconds times 100, so a 30-second budget
				// becomes 3000.
				targetComponent = SecondsThroughRoute * 100;
			}
			else if (MetersThroughRoute >= 0)
			{
				getComponentFromCost = cost => cost.Meters;
				targetComponent = MetersThroughRoute;
			}
			else
			{
				// Reachable only when the public fields are changed after construction so that
				// neither budget is non-negative.
				throw new NotSupportedException(UsageMessage);
			}

			// Return true if the cost of traversing either the currentMovement is
			// less than the target amount from the next intersection with respect to the
			// target property
			if (CalculateOneMoreDirection)
			{
				// A null movement continues; otherwise the end appearance's cumulative cost is
				// tested, which lets generation run through the whole current movement.
				return currentMovement == null ||
				       getComponentFromCost(currentMovement.EndAppearance.Cost) < targetComponent;
			}

			// Return true if the cost of traversing either the link is less than
			// the target amount with respect to the target property
			return currentLink == null || currentLink.m_To == null ||
			       getComponentFromCost(currentLink.m_To.Cost) < targetComponent;
		}

		// for use with the caching mechanism
		public override bool Equals(object obj)
		{
			// Doubles are compared exactly, so budgets must match to the last bit for two requests
			// to be equal.
			var other = obj as DirectionsCompletionRequest;

			if (!(obj is DirectionsCompletionRequest))
			{
				return false;
			}

			return FullRoute == other.FullRoute && CalculateOneMoreDirection == other.CalculateOneMoreDirection &&
			       SecondsThroughRoute == other.SecondsThroughRoute && MetersThroughRoute == other.MetersThroughRoute;
		}

		public override int GetHashCode()
		{
			// Each field is folded in with a multiply-by-7 step, so the same values in different
			// fields give different hashes.
			var hashcode = (FullRoute).GetHashCode();
			hashcode = 7 * hashcode + (CalculateOneMoreDirection).GetHashCode();
			hashcode = 7 * hashcode + (SecondsThroughRoute).GetHashCode();
			hashcode = 7 * hashcode + (MetersThroughRoute).GetHashCode();
			return hashcode;
		}
	}
}
