/*
 * Holds one address's street number and unit list and derives numeric forms of them. When no
 * street number is set, a unit of type Unit stands in for it, and the Processed getters and
 * GetStreetNumberString find that unit through a cached index computed on first use. Setting
 * StreetNumber or adding a unit resets the cache, so the next read sees the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Addresses;

namespace Zennetia.GeoBase.Addresses
{
    internal class SubStreetInfo
    {
        /// <summary>
        /// Captures the leading digits as the group "number" and allows up to two trailing letters,
        /// so "12a" yields 12.
        /// </summary>
        static string __numberRegexString = @"(?<number>[0-9]+)[a-z]{0,2}";
        static readonly Regex __simpleStreetNumberRegex = new Regex("^" + __numberRegexString + "$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Checked case-insensitively at the end of the candidate, so ordinals such as "5th" or
        /// "2ND" are not taken as street numbers.
        /// </summary>
        static readonly List<string> __disallowedNumberSuffixes = new List<string>
        {
            "st", "nd", "rd", "th"
        };
        /// <summary>
        /// Allows further groups after the first number, each starting with a hyphen or whitespace;
        /// for "12-14b" the number group is 12.
        /// </summary>
        static readonly Regex __complexStreetNumberRegex = new Regex("^" + __numberRegexString + @"([-\s][0-9]+[a-z]*)*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private string _streetNumber;
        /// <summary>
        /// Int32.MinValue marks the index as not yet computed; -1 means it was computed and no unit
        /// stands in for the street number.
        /// </summary>
        private int _indexOfUnitAsNumber = Int32.MinValue;
        private int _bestStreetNumberAsInt = Int32.MinValue;
        /// <summary>
        /// A unit above this value, or a floor above MaxUnitValueWithinBuilding, is refused by
        /// TryAddUnit.
        /// </summary>
        private const int MaxUnitValue = 9999;
        private const int MaxUnitValueWithinBuilding = 999;

        public SubStreetInfo()
        {
            StreetNumber = null;
            DisplayStreetNumber = null; // invalid default
            Units = new List<AddressUnit>();
            StreetNumberAsInt = -1; // invalid default
        }

        public SubStreetInfo(SubStreetInfo other)
        {
            StreetNumber = other.StreetNumber;
            DisplayStreetNumber = other.DisplayStreetNumber;
            Units = new List<AddressUnit>(other.Units);
            StreetNumberAsInt = other.StreetNumberAsInt;
        }

        public override bool Equals(Object obj)
        {
            // If parameter is null return false.
            var other = obj as SubStreetInfo;

            if (other == null)
            {
                return false;
            }
            
            return StreetNumber == other.StreetNumber && DisplayStreetNumber == other.DisplayStreetNumber && ArrayUtils.AreEqual(Units, other.Units);
        }

        public override int GetHashCode()
        {
            int h = StreetNumber != null ? StreetNumber.GetHashCode() : 0;
            foreach (var unit in Units)
            {
                h = h ^ unit.GetHashCode();
            }
            if (DisplayStreetNumber != null)
                h = h ^ DisplayStreetNumber.GetHashCode();
            return h;
        }

        public string StreetNumber
        {
            get { return _streetNumber; }
            set
            {
                // Whether a unit stands in depends on StreetNumber being null, so the cached index
                // is reset here.
                _indexOfUnitAsNumber = Int32.MinValue;
                _streetNumber = value;
                ParseStreetNumberToInt();
            }
        }

        public string DisplayStreetNumber { get; set; }
        public List<AddressUnit> Units { get; set; }

        public int StreetNumberAsInt { get; private set; }

        public bool TryAddUnit(AddressUnit newUnit)
        {
            // Only one unit per type is kept; a second unit of a type already present is refused
            // and false is returned.
            if(!Units.Exists(unit => unit.UnitType == newUnit.UnitType)) // already a unit of the same type in list, ignore
            {
                var unitNumberValue = StreetNumberToInt(newUnit.Unit);
                // Non-numeric units parse to -1 and pass these limits; "10000" is refused for any
                // type, and "1000" only for a floor.
                if (unitNumberValue > MaxUnitValue || // prevent large set of possible unit numbers
                        (newUnit.UnitType == UnitType.Floor && unitNumberValue > MaxUnitValueWithinBuilding)) // prevent large set of possible floor numbers
                {
                    return false;
                }
                
                _indexOfUnitAsNumber = Int32.MinValue;
                Units.Add(newUnit);
                return true;
            }

            return false;
        }

        public string ProcessedStreetNumber
        {
            get
            {
                VerifyIndexOfUnitAsNumberSet();
                if (_indexOfUnitAsNumber < 0)
                {
                    return StreetNumber;
                }

                return Units[_indexOfUnitAsNumber].Unit;
            }
        }

        public int ProcessedStreetNumberAsInt
        {
            get
            {
                // _bestStreetNumberAsInt is never reset directly, so the index reset by a
                // StreetNumber change or an added unit is what forces recalculation here.
                if (_bestStreetNumberAsInt == Int32.MinValue || _indexOfUnitAsNumber == Int32.MinValue)
                {
                    // if invalidate bestnumber or unit index, we need to recalc
                    var processedStreetNumberString = ProcessedStreetNumber;
                    _bestStreetNumberAsInt = (processedStreetNumberString != null)
                        ? StreetNumberToInt(processedStreetNumberString)
                        : -1;
                }

                return _bestStreetNumberAsInt;
            }
        }

        public List<AddressUnit> ProcessedUnits
        {
            get
            {
                VerifyIndexOfUnitAsNumberSet();
                if (_indexOfUnitAsNumber < 0)
                {
                    return Units;
                }
                var processedUnits = new List<AddressUnit>(Units);
                processedUnits.RemoveAt(_indexOfUnitAsNumber);
                return processedUnits;
            }
        }

        private void VerifyIndexOfUnitAsNumberSet() // selfcontained weakness, make sure this method is called in all getters
        {
            if (_indexOfUnitAsNumber == Int32.MinValue)
            {
                _indexOfUnitAsNumber = -1;
                if ( StreetNumber == null ) // if we don't have a valid street number
                {
                    // use a unit of type Unit as the street number (input was "# B29")
                    for (var i = 0; i < Units.Count; i++)
                    {
                        if (Units[i].UnitType == UnitType.Unit) // only unit types are considered for conversion to number
                        {
                            // Later matches overwrite earlier ones, so with several Unit-type
                            // units the last one is used.
                            _indexOfUnitAsNumber = i;
                        }
                    }
                }
            }
        }

        private void ParseStreetNumberToInt()
        {
            StreetNumberAsInt = StreetNumberToInt(_streetNumber);
        }

        internal static int StreetNumberToInt(string streetNumber)
        {
            if (streetNumber != null)
            {
                var unit = streetNumber;

                int number;
                var match = __complexStreetNumberRegex.Match(unit);
                // Without a match the group value is empty, and digits beyond the int range also
                // fail TryParse; both give -1, as does a null input.
                if (int.TryParse(match.Groups["number"].Value, out number))
                {
                    return number;
                }
            }
            return -1;
        }

        internal static bool IsSimpleStreetNumber(string candidate)
        {
            // "12a" passes, "12-14" fails the simple pattern, and "5th" matches it but is refused
            // by its suffix.
            return __simpleStreetNumberRegex.IsMatch(candidate) && !HasDisallowedSuffix(candidate); // we don't want 5th to be a street number
        }

        static private bool HasDisallowedSuffix(string candidate)
        {
            return ArrayUtils.Any(__disallowedNumberSuffixes, suffix => candidate.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
        }

        internal string GetStreetNumberString()
        {
            VerifyIndexOfUnitAsNumberSet();
            // When no unit stands in, this returns DisplayStreetNumber, not StreetNumber.
            return _indexOfUnitAsNumber >= 0 ? ProcessedStreetNumber : DisplayStreetNumber;
        }
    }
}
