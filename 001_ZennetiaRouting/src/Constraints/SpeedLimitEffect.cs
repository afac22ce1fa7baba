/*
 * Effect carrying a speed limit, described in km/h, with value equality on that speed.
 */
namespace Zennetia.Routing.Constraints
{
	public struct SpeedLimitEffect : IConstraintEffect
	{
		public SpeedLimitEffect(Speed speedLimit)
			: this()
		{
			SpeedLimit = speedLimit;
		}

		public Speed SpeedLimit { get; private set; }
		public string Description { get { return string.Format("Speed Limit: {0} km/h", SpeedLimit.KilometersPerHour); } }

		public override bool Equals(object obj)
		{
			if (null == obj || GetType() != obj.GetType())
				return false;

			return Equals((SpeedLimitEffect)obj);
		}

		public bool Equals(SpeedLimitEffect obj)
		{
			if (null == (object)obj)
				return false;

			// Two arguments resolve to the static object.Equals, so the Speed values are compared
			// through Speed's own Equals.
			return Equals(SpeedLimit, obj.SpeedLimit);
		}

		/// <summary>
		/// The hash matches equality, since only the speed contributes to it.
		/// </summary>
		public override int GetHashCode()
		{
			return SpeedLimit.GetHashCode();
		}
	}
}
