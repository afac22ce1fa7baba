/*
 * Requests the sites found at a set of points.
 */
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Query.SitesIntersectionService
{
	public class GetSitesByPointsRequest
	{
		/// <summary>
		/// Required.Always makes deserialization fail when unitPoints is missing or null.
		/// </summary>
		[Newtonsoft.Json.JsonProperty(PropertyName = "unitPoints", Required = Newtonsoft.Json.Required.Always,
			ItemConverterType = typeof(UnitPointConverter))]
		public IUnitPoint[] UnitPoints
		{
			get;
			set;
		}
	}
}
