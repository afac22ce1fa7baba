/*
 * Lists the two weight units, each with a Description holding path-style text.
 */
using System.ComponentModel;

namespace Zennetia.Navigation.Types
{
    public enum WeightUnits
    {
        [Description("/objects/units/mass/pounds_short")] lb,
        [Description("/objects/units/mass/kilograms_short")] kg
    }
}
