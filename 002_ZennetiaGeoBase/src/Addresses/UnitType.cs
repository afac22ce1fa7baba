using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Addresses {
    /// <summary>
    /// Generated from /regress/tpoolslib/gen_embedded_tokenly.pl - don't modify manually.
    /// </summary>
    public enum UnitType {
        /// <summary>
        /// No explicit values, so the order numbers them from 0 (Apartment). Reordering changes
        /// their meaning.
        /// </summary>
        Apartment,
	      Building,
	      Floor,
	      Suite,
	      Unit
    }
}
