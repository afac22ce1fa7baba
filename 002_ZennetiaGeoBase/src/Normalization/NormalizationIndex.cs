namespace Zennetia.GeoBase.Normalization
{
	/// <summary>
	/// The normalizations of one kind of token, as an INormalizationReader reads them.
	/// </summary>
	internal class NormalizationIndex
	{
	}
}
