/*
 * Links one point id to its site ids; pointId is always written, while siteIds is omitted when
 * null.
 */
namespace Zennetia.Sites.Core.Query.SitesIntersectionService
{
	public class SitesByPointId : ISitesByPointId
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "pointId")]
		public ulong PointId
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "siteIds", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
		public ulong[] SiteIds
		{
			get;
			set;
		}
	}
}
