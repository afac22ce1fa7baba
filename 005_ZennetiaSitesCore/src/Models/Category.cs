using Newtonsoft.Json;

namespace Zennetia.Sites.Core.Models
{
	public class Category : ICategory
	{
		[JsonProperty("id")]
		public ulong Id { get; set; }

		/// <summary>
		/// Id is always written; Name and Type are left out when null.
		/// </summary>
		[JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; set; }

		[JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
		public string Type { get; set; }
	}
}
