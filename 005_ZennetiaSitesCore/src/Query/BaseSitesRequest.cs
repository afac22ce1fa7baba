/*
 * Base for site requests, carrying an optional site model that is omitted from JSON when null.
 */
namespace Zennetia.Sites.Core.Query
{
	public abstract class BaseSitesRequest
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "siteModel", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public SiteModelType? SiteModel
		{
			get;
			set;
		}
	}
}
