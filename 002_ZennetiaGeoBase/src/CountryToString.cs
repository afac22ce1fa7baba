namespace Zennetia.GeoBase
{
	/// <summary>
	/// Country names as text: the name of the Country value ("USA", "UK"...), which is also the
	/// form the data file names use, and its lower-case form for matching queries.
	/// </summary>
	internal static class CountryToString
	{
		public static string QuickToString(Country country)
		{
			return country.ToString();
		}

		public static string ToString(Country country)
		{
			return QuickToString(country);
		}

		public static string ToNormalizedString(Country country)
		{
			return QuickToString(country).ToLowerInvariant();
		}
	}
}
