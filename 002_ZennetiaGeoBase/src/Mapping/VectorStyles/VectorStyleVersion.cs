using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Mapping.VectorStyles
{
	/// <summary>
	/// A version of a vector map style a GeoStream server offers (style name to versions, in the
	/// server's settings).
	/// </summary>
	[JSONSerializable]
	public class VectorStyleVersion
	{
	}
}
