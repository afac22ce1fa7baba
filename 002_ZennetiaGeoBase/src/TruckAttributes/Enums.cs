using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.TruckAttributes
{
    /// <summary>
    /// The values match the native restriction codes by position, so new members go only at the
    /// end, after LOADLMIN.
    /// </summary>
    internal enum RestrictionType
    {
        DIMA,
        DIMB,
        DIMC,
        DIMD,
        DIME,
        DIMF,
        DIMG,
        DIMH,
        DIMI,
        DIMJ,
        DIMK,
        DIML,
        DIMM,
        DIMN,
        DIMO,
        DIMP,
        LOADA,
        LOADB,
        LOADC,
        LOADD,
        LOADE,
        LOADF,
        LOADG,
        LOADH,
        LOADI,
        LOADJ,
        LOADK,
        LOADL,
        LOADM,
        LOADN,
        LOADO,
        LOADP,
        LOADQ,
        LOADS,
        LOADT,
        LOADU,
        LOADY,
        LOADZ,
        DF,
        BP,
        RM,
        SP,
        SEVENF,
        VT_MIN_NUMOFAXLES,
        VT_MIN_NUMOFTRAILERAXELS,
        VT_MIN_NUMOFWHEELS,
        VT_MIN_NUMOFTRAILERS,
        VT_MIN_TRAILERLENGTH,
        VT_MIN_A_TRAINCONVERTER,
        VT_MIN_B_TRAINCONVERTER,
        VT_MIN_C_TRAINCONVERTER,
        VT_MAX_NUMOFAXLES,
        VT_MAX_NUMOFTRAILERAXELS,
        VT_MAX_NUMOFWHEELS,
        VT_MAX_NUMOFTRAILERS,
        VT_MAX_TRAILERLENGTH,
        VT_MAX_A_TRAINCONVERTER,
        VT_MAX_B_TRAINCONVERTER,
        VT_MAX_C_TRAINCONVERTER,
        PREFROUTE,
        RESTRROUTE,
        // Non real restrictions
        LOADLMIN
    }

    /// <summary>
    /// Gives readable names to the dimension codes; each alias shares its code's value.
    /// </summary>
    internal enum RestrictionTypeAliases
    {
        Weight = RestrictionType.DIMA,
        Height = RestrictionType.DIMP,
        Width = RestrictionType.DIMO,
        Length = RestrictionType.DIMG
    }

    /// <summary>
    /// Enum flags for the various TA attributes.
    /// </summary>
    [Flags]
    public enum TAFlags
    {
        /// <summary>
        /// No truck attributes are set.
        /// </summary>
        NONE = 0,

        /// <summary>
        /// Flag is set if the STAA from the user was not the smallest STAA in a logical link.
        /// </summary>
        STAA = 1,

        /// <summary>
        /// Flag is set if the STAA from the user was not the restrictive truck (real or not)
        /// </summary>
        STAA_PHYSICAL = 2,

        /// <summary>
        /// Flag is set if the TD from the user was not the smallest STAA in a logical link.
        /// </summary>
        TD = 4,

        /// <summary>
        /// Flag is set if the TD from the user was not the restrictive truck (real or not)
        /// </summary>
        TD_PHYSICAL = 8,

        /// <summary>
        /// Flag is set the restricting truck attribute results from a legal restriction (not a physical)
        /// </summary>
        LEGAL = 16,

        /// <summary>
        /// Flag is set the restricting truck attribute results from a physical restriction (not a legal)
        /// </summary>
        PHYSICAL = 32,

        /// <summary>
        /// Flag is set if the Height from the user was not the restrictive truck (real or not)
        /// </summary>
        HEIGHT_FL = 64,

        /// <summary>
        /// Flag is set if the Weight from the user was not the restrictive truck (real or not)
        /// </summary>
        WEIGHT_FL = 128,

        /// <summary>
        /// Flag is set if the Length from the user was not the restrictive truck (real or not)
        /// </summary>
        LENGTH_FL = 256,

        /// <summary>
        /// Flag is set if the Length from the user was not the restrictive truck (real or not)
        /// </summary>
        LENGTH_48 = 512,

        /// <summary>
        /// Flag is set if the Length from the user was not the restrictive truck (real or not)
        /// </summary>
        LENGTH_53 = 1024,

        /// <summary>
        /// Flag is set if the Length from the user was not the restrictive truck (real or not)
        /// </summary>
        LENGTH_2 = 2048,

        /// <summary>
        /// Flag is set if the Length from the user was not the restrictive truck (real or not)
        /// </summary>
        LENGTH_3 = 4096,

        /// <summary>
        /// Flag is set if the Width from the user was not the restrictive truck (real or not)
        /// </summary>
        WIDTH_FL = 8192,

        /// <summary>
        /// Flag is set if the Width from the user was not the restrictive truck (real or not)
        /// </summary>
        WIDTH_102 = 16384,

        /// <summary>
        /// Flag is set if the Speed from the user was not the restrictive truck (real or not)
        /// </summary>
        SPEED = 32768
    }

    /// <summary>
    /// NotApplicable is zero, so a default-initialized value counts as having no unit.
    /// </summary>
    internal enum Units
    {
        NotApplicable,
        KilometersPerHour,
        MilesPerHour,
        MetricTons,
        Centimeters,
        Meters,
        Liters,
        Tons,
        Inches,
        Feet,
        Gallons
    }
}
