/*
 * Adds paging to subscription-filtered site requests.
 */
namespace Zennetia.Sites.Core.Query
{
	public abstract class BaseSitesSearch : BaseSubscriptionFilteredSitesRequest
	{
		/// <summary>
		/// A plain int is never null, so limit and offset are always written, as 0 when unset.
		/// </summary>
		[Newtonsoft.Json.JsonProperty(PropertyName = "limit", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int Limit
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "offset", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int Offset
		{
			get;
			set;
		}
	}
}
