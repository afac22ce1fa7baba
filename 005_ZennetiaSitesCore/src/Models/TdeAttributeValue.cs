using Newtonsoft.Json;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Models
{
	/// <summary>
	/// Attribute value as the back office (TDE) sends it: the value as text with its attribute
	/// definition. The id is optional here.
	/// </summary>
	public class TdeAttributeValue : IAttributeValue
	{
		[JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
		public ulong Id { get; set; }

		[JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
		public string Value { get; set; }

		[JsonProperty("attributeDefinition", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(AttributeConverter))]
		public IAttribute Attribute { get; set; }
	}
}
