using System.Collections.Generic;
using Zennetia.GeoBase.GeoStream.Authentication;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoStream.Server
{
	/// <summary>
	/// What a GeoStream server says about itself (settings.ashx GetServerInfo): its default data
	/// set, the data sets with their bounding boxes, the tile size it recommends and the hashes of
	/// its map styles.
	/// </summary>
	[JSONSerializable]
	[Unobfuscated]
	public class ServerInfo
	{
		[Serialize]
		public string DefaultDataSetName;
		[Serialize]
		public int RecommendedTileSize;
		[Serialize]
		public NameBoundingBoxPair[] DataSetsRepositoryData;
		/// <summary>Map style name to hash; the empty name is the default style.</summary>
		[Serialize]
		public Dictionary<string, string> MapStyleHashes;

		/// <summary>The hash of the named map style (the empty name for the default), or null.</summary>
		public string GetMapStyleHash(string styleName)
		{
			string hash;
			if (MapStyleHashes != null && MapStyleHashes.TryGetValue(styleName ?? string.Empty, out hash))
				return hash;
			return null;
		}
	}
}
