using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Repositories
{
	/// <summary> Set of supported repository types. </summary>
	#pragma warning disable 1591
	internal enum RepositoryType
	{
		/// <summary>
		/// The set of repository types. Unknown comes last.
		/// </summary>
		Global,
		Region,
		Truck,
		RoadEdits,
		TimeZones,
		PointAddress,
		Unknown,
	}
}
