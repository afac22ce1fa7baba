/*
 * Paged, subscription-filtered text search, optionally within a geometry string; each field is
 * left out of JSON when null.
 */
namespace Zennetia.Sites.Core.Query
{
	public class SitesSearchByText : BaseSitesSearch, ISitesSearchByText
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "geometryWkt", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string GeometryWkt
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "searchText", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string SearchText
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable, so leaving it unset omits the key rather than sending false.
		/// </summary>
		[Newtonsoft.Json.JsonProperty(PropertyName = "isPrefixSearch", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public bool? IsPrefixSearch
		{
			get;
			set;
		}
	}
}
