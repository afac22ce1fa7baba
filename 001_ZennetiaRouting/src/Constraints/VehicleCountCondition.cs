/*
 * Integer vehicle limits. An abstract base stores a count and supplies the description and
 * equality, and each subclass only fixes the Name. Description reads like "Maximum Number of Axles
 * is 5". Equality needs the exact same runtime type and the same count, so a minimum and a maximum
 * axle condition with equal counts stay unequal.
 */
namespace Zennetia.Routing.Constraints
{
	public abstract class VehicleCountCondition : IConstraintCondition
	{
		public abstract string Name { get; }

		/// <summary>
		/// Count is not range-checked, so zero or negative values are kept as given.
		/// </summary>
		protected VehicleCountCondition(int count)
		{
			Count = count;
		}

		public string Description { get { return string.Format("{0} is {1}", Name, Count); } }

		public int Count { get; private set; }

		public override bool Equals(object obj)
		{
			// This runtime type test is what keeps different subclasses with the same count apart.
			// The typed overload below checks only Count.
			if (null == obj || GetType() != obj.GetType())
				return false;

			return Equals((VehicleCountCondition)obj);
		}

		public bool Equals(VehicleCountCondition obj)
		{
			if (null == obj)
				return false;

			return Count.Equals(obj.Count);
		}

		/// <summary>
		/// The hash uses only Count, so subclasses sharing a count collide but still compare
		/// unequal.
		/// </summary>
		public override int GetHashCode()
		{
			return Count.GetHashCode();
		}
	}

	public class MaxNumberOfAxlesCondition : VehicleCountCondition
	{
		public MaxNumberOfAxlesCondition(int maxAxleCount)
			: base(maxAxleCount)
		{
		}

		public override string Name { get { return "Maximum Number of Axles"; } }
	}

	public class MaxNumberOfTrailerAxlesCondition : VehicleCountCondition
	{
		public MaxNumberOfTrailerAxlesCondition(int maxTrailerAxleCount)
			: base(maxTrailerAxleCount)
		{
		}

		public override string Name { get { return "Maximum Number of Trailer Axles"; } }
	}

	public class MaxNumberOfTrailersCondition : VehicleCountCondition
	{
		public MaxNumberOfTrailersCondition(int maxTrailerCount)
			: base(maxTrailerCount)
		{
		}

		public override string Name { get { return "Maximum Number of Trailers"; } }
	}

	public class MaxNumberOfWheelsCondition : VehicleCountCondition
	{
		public MaxNumberOfWheelsCondition(int maxWheelsCount)
			: base(maxWheelsCount)
		{
		}

		public override string Name { get { return "Maximum Number of Wheels"; } }
	}

	public class MinNumberOfAxlesCondition : VehicleCountCondition
	{
		public MinNumberOfAxlesCondition(int minAxleCount)
			: base(minAxleCount)
		{
		}

		public override string Name { get { return "Minimum Number of Axles"; } }
	}

	public class MinNumberOfTrailerAxlesCondition : VehicleCountCondition
	{
		public MinNumberOfTrailerAxlesCondition(int minTrailerAxleCount)
			: base(minTrailerAxleCount)
		{
		}

		public override string Name { get { return "Minimum Number of Trailer Axles"; } }
	}

	public class MinNumberOfTrailersCondition : VehicleCountCondition
	{
		public MinNumberOfTrailersCondition(int minTrailerCount)
			: base(minTrailerCount)
		{
		}

		public override string Name { get { return "Minimum Number of Trailers"; } }
	}
}
