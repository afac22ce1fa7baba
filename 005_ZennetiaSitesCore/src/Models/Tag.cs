using Newtonsoft.Json;

namespace Zennetia.Sites.Core.Models
{
	/// <summary>
	/// A tag that sites and subscriptions carry; the copy constructor copies the three values.
	/// </summary>
	public class Tag : ITag
	{
		[JsonConstructor]
		public Tag(ITag source = null)
		{
			if (source != null) {
				Id = source.Id;
				Name = source.Name;
				IsGlobal = source.IsGlobal;
			}
		}

		[JsonProperty("id", Required = Required.Always)]
		public ulong Id { get; set; }

		[JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; set; }

		[JsonProperty("isGlobal", NullValueHandling = NullValueHandling.Ignore)]
		public bool? IsGlobal { get; set; }
	}
}
