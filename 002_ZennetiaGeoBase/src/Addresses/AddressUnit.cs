using System;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// An AddressUnit contains address information for an apartment, unit, or suite. This information is used by both IStreetAddressData and IStructuredAddressData<br/>
    /// </summary>
    [JSONSerializable]
    public class AddressUnit
    {
        /// <summary>
        /// The Unit type (e.g. Unit, Lot, Apartment, Suite)
        /// </summary>
        [Serialize(StartAtVersion="4.30")]
        public UnitType UnitType { get; set; }

        /// <summary>
        /// The Unit string (e.g. 55, A, PH, B)
        /// </summary>
        [Serialize(StartAtVersion="4.30")]
        public string Unit { get; set; }

        internal AddressUnit()
        {
        }

        /// <summary>
        /// Creates a new instance of an AddressUnit
        /// </summary>
        /// <param name="unitType">The Unit type (Unit, Lot, Apartment, Suite).</param>
        /// <param name="unit">The Unit string (1, A, PH, B).</param>
        public AddressUnit(UnitType unitType, string unit)
        {
            UnitType = unitType;
            // The unit string is normalized on construction, which makes equality below
            // case-insensitive in practice.
            Unit = FormatUnit(unit);
        }

        string FormatUnit(string unit)
        {
            // Null stays null and empty stays empty; a value not starting with a letter is
            // lowercased in full, so "3B" becomes "3b".
            if (string.IsNullOrEmpty(unit) || !Char.IsLetter(unit[0]))// unit[0] isn't a letter
                return unit == null ? null : unit.ToLower();

            // A first letter is uppercased and the rest lowercased, so "ph" and "PH" both become
            // "Ph".
            return unit[0].ToString().ToUpper() + (unit.Length > 1 ? unit.Substring(1).ToLower() : string.Empty);
        }

        /// <summary>
        /// Returns true if the other object is an AddressUnit instance with the same UnitType and Unit string.
        /// </summary>
        /// <param name="other">Object to test for equality with this AddressUnit.</param>
        /// <returns>True if other is an AddressUnit object with the same UnitType and Unit string.</returns>
        public override bool Equals(object other)
        {
            var otherUnit = other as AddressUnit;
            if (otherUnit == null)
                return false;
            return UnitType == otherUnit.UnitType && Unit == otherUnit.Unit;
        }

        /// <summary>
        /// Gets a hashcode based on the UnitType and Unit string of this AddressUnit.
        /// </summary>
        /// <returns>The hash code of this AddressUnit.</returns>
        public override int GetHashCode()
        {
            // A null Unit hashes as zero, which matches Equals treating two null Units as equal.
            return UnitType.GetHashCode() ^ (Unit == null ? 0 : Unit.GetHashCode());
        }

        /// <summary>
        /// Gets a string representation of this AddressUnit in the form of [UnitType] [Unit] (e.g. "Unit 1", "Suite B", "PH 3").
        /// </summary>
        /// <returns>A string representation of this AddressUnit.</returns>
        public override string ToString()
        {
            return UnitType + " " + Unit;
        }

        internal string ToLocalizedString(UnitNameGroup localizedUnitTypes)
        {
            // Throws KeyNotFoundException when the group has no name for this UnitType.
            return localizedUnitTypes[UnitType] + " " + Unit;
        }

        internal JSONObject ToJSON()
        {
            return new JSONObject
            {
                {"ut", this.UnitType.ToString()},
                {"u", this.Unit},
            };
        }

        /// <summary>
        /// Any unparseable or missing type falls back to Unit, and a missing unit string becomes
        /// empty, not null.
        /// </summary>
        internal void FromJSON(JSONObject source)
        {
            var unitT = source.Get("ut", UnitType.Unit.ToString());
            UnitType resultUnit;
            if (EnumUtil<Enum>.TryParse<UnitType>(unitT, out resultUnit))
            {
                this.UnitType = resultUnit;
            }
            else
            {
                this.UnitType = UnitType.Unit;
            }
            // Read as stored; FormatUnit is not applied here, so the case is kept as it is in the
            // JSON.
            this.Unit = source.Get("u", string.Empty);
        }
    }
}
