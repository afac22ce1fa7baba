/*
 * Response carrying site results, each read by SiteResultConverter.
 */
using Zennetia.Sites.Core.Models;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Query
{
	public class SitesResponse : BaseResponse, ISitesResponse
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "sites", ItemConverterType = typeof(SiteResultConverter),
			NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public ISiteResult[] Sites
		{
			get;
			set;
		}

		/// <summary>
		/// Runs the base step for Errors first, then replaces a null Sites with an empty array.
		/// </summary>
		public override void InitialiseMembersIfNull()
		{
			base.InitialiseMembersIfNull();
			if (Sites == null)
			{
				Sites = new ISiteResult[0];
			}
		}
	}
}
