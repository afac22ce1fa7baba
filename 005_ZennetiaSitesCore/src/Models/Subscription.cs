using Newtonsoft.Json;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Models
{
	public class Subscription : ISubscription
	{
		/// <summary>
		/// Required.Always: reading fails with an exception when id is missing or null.
		/// </summary>
		[JsonProperty("id", Required = Required.Always)]
		public ulong Id { get; set; }

		[JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; set; }

		/// <summary>
		/// Color and Icon are kept as the text the server sends.
		/// </summary>
		[JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
		public string Color { get; set; }

		[JsonProperty("icon", NullValueHandling = NullValueHandling.Ignore)]
		public string Icon { get; set; }

		[JsonProperty("defaultToActive", NullValueHandling = NullValueHandling.Ignore)]
		public bool? DefaultToActive { get; set; }

		/// <summary>
		/// Tags are read item by item through TagConverter.
		/// </summary>
		[JsonProperty("tags", ItemConverterType = typeof(TagConverter), NullValueHandling = NullValueHandling.Ignore)]
		public ITag[] Tags { get; set; }

		[JsonProperty("internalData", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(InternalSubscriptionDataConverter))]
		public IInternalSubscriptionData InternalData { get; set; }
	}
}
