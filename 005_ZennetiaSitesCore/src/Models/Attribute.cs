/*
 * Describes an attribute by id, name and data type, built either from JSON or from code.
 */
using Newtonsoft.Json;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Models
{
	public class Attribute : IAttribute
	{
		/// <summary>
		/// Used for JSON. Its nullable type parameter, bound to the "type" key, lets input without
		/// a type yield a null DataType, while the public constructor always sets one.
		/// </summary>
		[JsonConstructor]
		private Attribute(ulong id, string name, AttributeDataType? type)
		{
			Id = id;
			Name = name;
			DataType = type;
		}

		public Attribute(ulong id, string name, AttributeDataType dataType)
		{
			Id = id;
			Name = name;
			DataType = dataType;
		}

		#region Public Properties

		[JsonProperty(PropertyName = "id", Required = Required.Always)]
		public ulong Id
		{
			get;
			private set;
		}

		[JsonProperty(PropertyName = "name", NullValueHandling = NullValueHandling.Ignore)]
		public string Name
		{
			get;
			private set;
		}

		[JsonProperty(PropertyName = "type", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(AttributeDataTypeEnumConverter))]
		public AttributeDataType? DataType
		{
			get;
			private set;
		}

		/// <summary>
		/// Not a constructor argument, so only JSON fills it, through the private setter. Instances
		/// built in code keep it null.
		/// </summary>
		[JsonProperty(PropertyName = "isGlobal", NullValueHandling = NullValueHandling.Ignore)]
		public bool? IsGlobal
		{
			get;
			private set;
		}

		#endregion
	}
}
