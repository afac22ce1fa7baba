/*
 * Distance-based vehicle limits. An abstract base holds a Distance and formats and compares it,
 * and each subclass only supplies a Name. The constructor is internal, so new kinds can derive
 * only inside this assembly, while the public subclasses can be created anywhere. Equality needs
 * identical runtime types plus equal distances.
 */
namespace Zennetia.Routing.Constraints {
	public abstract class VehicleDistanceCondition : IConstraintCondition {
		public abstract string Name { get; }

		internal VehicleDistanceCondition(Distance distance) {
			Distance = distance;
		}

		/// <summary>
		/// Description is fixed to meters. Other units go through GetDescription.
		/// </summary>
		public string Description { get { return GetDescription(Distance.Unit.Meters); } }

		public Distance Distance { get; private set; }

		/// <summary>
		/// Produces "{Name} is {value} {unit}". The number comes from Distance.Convert for the
		/// chosen unit, and the unit prints as its enum member name.
		/// </summary>
		public string GetDescription(Distance.Unit unit) { return string.Format("{0} is {1} {2}", Name, Distance.Convert(unit), unit); }

		public override bool Equals(object obj) {
			// The exact type match keeps, for example, a LengthCondition and a WidthCondition with
			// the same distance unequal.
			if (null == obj || GetType() != obj.GetType())
				return false;

			return Equals((VehicleDistanceCondition)obj);
		}

		public bool Equals(VehicleDistanceCondition obj) {
			if (null == obj)
				return false;

			// This relies on Distance.Equals. Called directly, this typed overload does not
			// compare runtime types.
			return Distance.Equals(obj.Distance);
		}

		/// <summary>
		/// The hash is the distance's alone, which is consistent with equality.
		/// </summary>
		public override int GetHashCode() { return Distance.GetHashCode(); }
	}

	public class ExtremeAxleLengthCondition : VehicleDistanceCondition
	{
		public ExtremeAxleLengthCondition(Distance maxAxleLength) : base(maxAxleLength)
		{
		}

		public override string Name { get { return "Maximum Extreme Axle Length"; } }
	}

	public class HeightCondition : VehicleDistanceCondition
	{
		public HeightCondition(Distance maxHeight) : base(maxHeight)
		{
		}

		public override string Name { get { return "Maximum Vehicle Height"; } }
	}

	public class KingpinToEndCondition : VehicleDistanceCondition
	{
		public KingpinToEndCondition(Distance maxDistance) : base(maxDistance)
		{
		}

		public override string Name { get { return "Maximum Vehicle Kingpin to End of Vehicle"; } }
	}

	public class KingpinToLastAxleCondition : VehicleDistanceCondition
	{
		public KingpinToLastAxleCondition(Distance maxDistance) : base(maxDistance)
		{
		}

		public override string Name { get { return "Maximum Vehicle Kingpin to Last Trailer Axle"; } }
	}

	public class KingpinToMiddleOfLastTandemCondition : VehicleDistanceCondition
	{
		public KingpinToMiddleOfLastTandemCondition(Distance maxDistance) : base(maxDistance)
		{
		}

		public override string Name { get { return "Maximum Vehicle Kingpin to Middle of Last Tandem on Trailer"; } }
	}

	public class LengthCondition : VehicleDistanceCondition
	{
		public LengthCondition(Distance maxLength) : base(maxLength)
		{
		}

		public override string Name { get { return "Maximum Vehicle Length"; } }
	}

	public class MaxTrailerLengthCondition : VehicleDistanceCondition
	{
		public MaxTrailerLengthCondition(Distance maxTrailerLength) : base(maxTrailerLength)
		{
		}

		public override string Name { get { return "Maximum Vehicle Trailer Length"; } }
	}

	/// <summary>
	/// Only the Name separates this from MaxTrailerLengthCondition. The type check in Equals keeps
	/// the two distinct even for equal distances.
	/// </summary>
	public class MinTrailerLengthCondition : VehicleDistanceCondition
	{
		public MinTrailerLengthCondition(Distance minTrailerLength) : base(minTrailerLength)
		{
		}

		public override string Name { get { return "Minimum Vehicle Trailer Length"; } }
	}

	public class TractorLengthCondition : VehicleDistanceCondition
	{
		public TractorLengthCondition(Distance maxLength) : base(maxLength)
		{
		}

		public override string Name { get { return "Maximum Vehicle Tractor Length"; } }
	}

	public class WidthCondition : VehicleDistanceCondition
	{
		public WidthCondition(Distance maxWidth) : base(maxWidth)
		{
		}

		public override string Name { get { return "Maximum Vehicle Width"; } }
	}
}
