/*
 * Adds a free-text Query to the shared search settings; CloneForSource hides the base version so
 * per-source clones keep the query as well as the base fields filtered for the source.
 */
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geocoding {
    [JSONSerializable]
	public class LocationSearchArgs : LocationSearchBaseArgs
	{
        [Serialize]
		public string Query { get; set; }
		
		public LocationSearchArgs()
		{
			Query = string.Empty;
		}

		/// <summary>
		/// Copies only the base fields; Query is set by the caller.
		/// </summary>
		private LocationSearchArgs(LocationSearchBaseArgs other)
			: base(other)
		{
		}

		internal new LocationSearchArgs CloneForSource(LocationSearchSource source)
		{
			var baseArgs = base.CloneForSource(source);

			return new LocationSearchArgs(baseArgs)
			{
				Query = Query
			};
		}

		/// <summary>
		/// For debugging purposes.
		/// </summary>
		public override string ToString()
		{
			return Query;
		}
	}
    
}
