namespace Zennetia.GeoBase.Addresses
{
	/// <summary>
	/// How a country writes units beside street numbers (AddressUnitDetector): the separators
	/// and the suffixes that are not units.
	/// </summary>
	internal class UnitFormat
	{
		/// <summary>Joins a unit to its street number, e.g. '-' in "3-12".</summary>
		public char UnitAttachedToStreetNumberSeparator;
		/// <summary>Separates a street number range from a unit, e.g. '/' in "3/12".</summary>
		public char StreetAndUnitNumberRangeSeparator;
		/// <summary>Suffixes after a number that do not make it a unit.</summary>
		public string[] ExcludedUnitSuffixes = new string[0];
		/// <summary>Ordinal suffixes ("st", "nd"...), which make a number a street name.</summary>
		public string[] OrdinalSuffixes = new string[0];
	}
}
