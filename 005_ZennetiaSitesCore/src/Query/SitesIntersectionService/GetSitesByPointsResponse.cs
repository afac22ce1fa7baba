/*
 * Response listing, for each point, the site ids found. A null list is omitted and can be replaced
 * by an empty array.
 */
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Query.SitesIntersectionService
{
	public class GetSitesByPointsResponse : BaseResponse, IGetSitesByPointsResponse
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "sitesByPoints",
			ItemConverterType = typeof(SitesByPointConverter),
			DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
		public ISitesByPointId[] SitesByPointIds
		{
			get;
			set;
		}

		/// <summary>
		/// Runs the base step for Errors first, then replaces a null list.
		/// </summary>
		public override void InitialiseMembersIfNull()
		{
			base.InitialiseMembersIfNull();
			if (SitesByPointIds == null)
			{
				SitesByPointIds = new ISitesByPointId[0];
			}
		}
	}
}
