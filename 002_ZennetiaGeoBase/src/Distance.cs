namespace Zennetia.GeoBase.Measurement
{
	/// <summary>A length with its unit, e.g. new Distance(400, DistanceUnit.METERS).</summary>
	public struct Distance
	{
		public Distance(double value, DistanceUnit unit)
			: this()
		{
			Value = value;
			Unit = unit;
		}

		public double Value { get; set; }

		public DistanceUnit Unit { get; set; }

		/// <summary>The length in another unit.</summary>
		public double Convert(DistanceUnit unit)
		{
			return MathUtil.ConvertUnits(Value, Unit, unit);
		}
	}
}
