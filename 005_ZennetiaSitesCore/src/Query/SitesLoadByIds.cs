/*
 * Asks for sites by id; siteIds is optional and is written as null when unset.
 */
using System;

namespace Zennetia.Sites.Core.Query
{
	public class SitesLoadByIds : BaseSitesRequest, ISitesLoadByIds
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "siteIds", Required = Newtonsoft.Json.Required.Default)]
		public UInt64[] SiteIds
		{
			get;
			set;
		}
	}
}
