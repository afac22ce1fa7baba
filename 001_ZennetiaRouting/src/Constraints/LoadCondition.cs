/*
 * Condition pairing a load type with a weight, formatted in kilograms or tonnes.
 */
namespace Zennetia.Routing.Constraints
{
	public struct LoadCondition : IConstraintCondition
	{
		public LoadCondition(LoadType loadType, Weight weight)
			: this()
		{
			LoadType = loadType;
			Weight = weight;
		}

		public LoadType LoadType { get; private set; }
		public Weight Weight { get; private set; }

		/// <summary>
		/// Description defaults to kilograms and follows the pattern "Load Condition: {type}
		/// {weight} Kg".
		/// </summary>
		public string Description { get { return GetDescription(Weight.Kg, Weight.Unit.Kg); } }
		public string Name { get { return "Load Condition"; } }

		/// <summary>
		/// Picks the matching numeric property of Weight, then formats it through the internal
		/// overload.
		/// </summary>
		public string GetDescription(Weight.Unit unit)
		{
			switch (unit)
			{
				case Weight.Unit.Kg:
					return GetDescription(Weight.Kg, unit);
				case Weight.Unit.Tonne:
					return GetDescription(Weight.Tonne, unit);
				default:
					// Any unit other than Kg or Tonne throws NotSupportedException.
					throw new System.NotSupportedException();
			}
		}

		internal string GetDescription(double weight, Weight.Unit units)
		{
			return string.Format("{0}: {1} {2} {3}",
				Name,
				LoadType,
				weight,
				units);
		}
	}
}
