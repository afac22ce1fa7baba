/*
 * Pairs an id and a value string with the attribute it belongs to, copyable from any
 * IAttributeValue.
 */
using Newtonsoft.Json;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Models
{
	public class AttributeValue : IAttributeValue
	{
		#region Constructors
		[JsonConstructor]
		public AttributeValue(IAttributeValue source = null)
		{
			if (source != null) {
				Id = source.Id;
				Value = source.Value;
				Attribute = source.Attribute;
			}
		}

		#endregion
		#region Public Properties

		[JsonProperty(PropertyName = "id", Required = Required.Always)]
		public ulong Id {
			get;
			set;
		}

		[JsonProperty(PropertyName = "value", NullValueHandling = NullValueHandling.Ignore)]
		public string Value {
			get;
			set;
		}

		[JsonProperty(PropertyName = "attribute", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(AttributeConverter))]
		public IAttribute Attribute {
			get;
			set;
		}

		#endregion
	}
}
