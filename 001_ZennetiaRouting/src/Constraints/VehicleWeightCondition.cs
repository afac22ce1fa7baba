/*
 * Weight limits. An abstract base keeps a maximum Weight, describes it in a chosen unit and
 * compares by exact type plus weight, and subclasses only set the Name. The description itself
 * prefixes "Maximum", so the names here omit it, giving "Maximum Gross Weight is {value} Kg".
 */
namespace Zennetia.Routing.Constraints {
    public abstract class VehicleWeightCondition : IConstraintCondition {
        public abstract string Name { get; }

        /// <summary>
        /// The constructor is internal, so only this assembly can add further weight kinds. The
        /// public subclasses can be built anywhere.
        /// </summary>
        internal VehicleWeightCondition(Weight maxWeight) { MaxWeight = maxWeight; }

        public Weight MaxWeight { get; private set; }

        /// <summary>
        /// Kilograms by default. Pass a Weight.Unit to GetDescription for another unit; the number
        /// comes from Weight.Convert.
        /// </summary>
        public string Description { get { return GetDescription(Weight.Unit.Kg); } }

        public string GetDescription(Weight.Unit unit) { return string.Format("Maximum {0} is {1} {2}", Name, MaxWeight.Convert(unit), unit); }

        public override bool Equals(object obj) {
            // Different subclasses with the same weight, such as tandem and tridem axle limits,
            // are never equal.
            if (null == obj || GetType() != obj.GetType())
                return false;

            return Equals((VehicleWeightCondition)obj);
        }

        public bool Equals(VehicleWeightCondition obj) {
            if (null == obj)
                return false;

            return MaxWeight.Equals(obj.MaxWeight);
        }

        /// <summary>
        /// The hash comes from MaxWeight alone, matching equality.
        /// </summary>
        public override int GetHashCode() { return MaxWeight.GetHashCode(); }
    }

    public class GrossWeightCondition : VehicleWeightCondition
    {
        public GrossWeightCondition(Weight maxWeight) : base(maxWeight)
        {
        }

        public override string Name { get { return "Gross Weight"; } }
    }

    public class TandemAxleWeightCondition : VehicleWeightCondition
    {
        public TandemAxleWeightCondition(Weight maxWeight) : base(maxWeight)
        {
        }

        public override string Name { get { return "Tandem Axle Weight"; } }
    }

    public class TridemAxleWeightCondition : VehicleWeightCondition
    {
        public TridemAxleWeightCondition(Weight maxWeight) : base(maxWeight)
        {
        }

        public override string Name { get { return "Tridem Axle Weight"; } }
    }

    public class UnladenWeightCondition : VehicleWeightCondition
    {
        public UnladenWeightCondition(Weight maxWeight) : base(maxWeight)
        {
        }

        public override string Name { get { return "Unladen Vehicle Weight"; } }
    }

    public class WeightPerAxleCondition : VehicleWeightCondition
    {
        public WeightPerAxleCondition(Weight maxWeight) : base(maxWeight)
        {
        }

        public override string Name { get { return "Weight Per Axle"; } }
    }
}
