/*
 * Currency options, each tagged with a Description string.
 */
using System.ComponentModel;

namespace Zennetia.Navigation.Constants
{
    public enum CurrencyType
    {
        [Description("type/currency/us")] USD,
        [Description("type/currency/cad")] CAD
    }
}
