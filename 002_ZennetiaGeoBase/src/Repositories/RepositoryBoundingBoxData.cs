/*
 * A serializable record of a repository's name, hash and bounding boxes; RepositoryType carries no
 * Serialize mark.
 */
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Repositories
{
	[JSONSerializable]
	public struct RepositoryBoundingBoxData
	{
		[Serialize]
		public string Name;
		[Serialize]
		public string Hash;
		[Serialize]
		public BoundingBox[] BoundingBoxes;

		internal RepositoryType RepositoryType
		{
			get;
			set;
		}

	}
}
