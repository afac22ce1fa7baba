using System.Collections.Generic;
using Newtonsoft.Json;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Models
{
	/// <summary>
	/// One site of a search result with the values the server sent along with it.
	/// </summary>
	public class SiteResult : ISiteResult
	{
		[JsonProperty("qualifier", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(QualifierConverter))]
		public IDictionary<string, object> Qualifier { get; set; }

		[JsonProperty("site", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(SiteDataConverter))]
		public ISiteData Site { get; set; }
	}
}
