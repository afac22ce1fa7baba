using System.ComponentModel;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// The unit system used for distances in instructions.
    /// </summary>
    [MakeNativeEnum("UnitSystem_gen.h", "UnitSystem", "UnitSystem")]
    public enum UnitSystem
    {
        /// <summary>
        /// Zero is the default value of the enum.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// The values are mirrored in a generated native header, so changing them breaks the match
        /// with native code.
        /// </summary>
        Metric = 1,
        [Description("Feet")]
        ImperialFeet = 2,
        [Description("Yards")]
        ImperialYards = 3,
    }
}
