/*
 * Weight value stored in kilograms; tonnes are converted on input and output by a factor of 1000.
 */
using System;

namespace Zennetia.Routing
{
    public struct Weight
    {
        public enum Unit
        {
            Kg,
            Tonne
        }

        public Weight(Unit unit, double value) : this()
        {
            Kg = ConvertToKg(unit, value);
        }

        /// <summary>
        /// The only stored value; Zero and default(Weight) both hold 0 kg.
        /// </summary>
        public double Kg { get; private set; }
        /// <summary>
        /// Computed from Kg on every read, so 2500 kg reads back as 2.5.
        /// </summary>
        public double Tonne { get { return ConvertFromKg(Unit.Tonne, Kg); } }

        public double Convert(Unit toUnit)
        {
            return ConvertFromKg(toUnit, Kg);
        }

        public override string ToString()
        {
            return string.Format("{0} kg", Kg);
        }

        public static Weight Zero { get { return new Weight(Unit.Kg, 0); } }

        /// <summary>
        /// For example, 2.5 tonnes becomes 2500 kg; an enum value outside Kg and Tonne throws
        /// NotSupportedException, as it does in ConvertFromKg.
        /// </summary>
        static double ConvertToKg(Unit fromUnit, double value)
        {
            switch (fromUnit)
            {
                case Unit.Kg:
                    return value;
                case Unit.Tonne:
                    return value * 1000;
                default:
                    throw new NotSupportedException();
            }
        }

        static double ConvertFromKg(Unit toUnit, double value)
        {
            switch (toUnit)
            {
                case Unit.Kg:
                    return value;
                case Unit.Tonne:
                    return value / 1000;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
