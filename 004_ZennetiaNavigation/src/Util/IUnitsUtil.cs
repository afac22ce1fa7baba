using Zennetia.Navigation.Types;
using UnitsNet;

namespace Zennetia.Navigation.Util
{
    /// <summary>
    /// The target unit is passed separately from the UnitsNet quantity, so one Length or Mass can
    /// be shown in any listed unit.
    /// </summary>
    public interface IUnitsUtil
    {
        /// <summary>
        ///     Formats the given distance based on the given units.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <param name="unit">The dimension unit to use to print.</param>
        /// <returns></returns>
        string FormatDimension(Length length, DimensionUnits unit);

        /// <summary>
        ///     Formats the given weight for the given unit.
        /// </summary>
        /// <param name="weight">The weight.</param>
        /// <param name="unit">The unit.</param>
        /// <returns></returns>
        string FormatWeight(Mass weight, WeightUnits unit);
    }
}
