namespace Zennetia.GeoBase.Normalization
{
	/// <summary>
	/// The name normalizations of a country (CountryDesc.NormTable).
	/// </summary>
	internal class NormalizationTable
	{
	}
}
