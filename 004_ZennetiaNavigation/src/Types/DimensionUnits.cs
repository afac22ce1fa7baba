/*
 * Dimension units, meters and feet, each with a Description key string.
 */
using System.ComponentModel;

namespace Zennetia.Navigation.Types
{
    public enum DimensionUnits
    {
        [Description("/objects/units/dimension/meters_short")]
        m,

        [Description("/objects/units/dimension/feet_short")]
        ft
    }
}
