/*
 * Holds a phone number with its type and contact strings, each omitted from JSON when null.
 */
using Newtonsoft.Json;

namespace Zennetia.Sites.Core.Models
{
	public class PhoneNumber : IPhoneNumber
	{
		#region Constructors
		[JsonConstructor]
		public PhoneNumber(IPhoneNumber source = null)
		{
			if (source != null) {
				Type = source.Type;
				Contact = source.Contact;
				Number = source.Number;
			}
		}

		#endregion
		#region Public Properties

		[JsonProperty(PropertyName = "type", NullValueHandling = NullValueHandling.Ignore)]
		public string Type {
			get;
			set;
		}
		[JsonProperty(PropertyName = "contact", NullValueHandling = NullValueHandling.Ignore)]
		public string Contact {
			get;
			set;
		}
		[JsonProperty(PropertyName = "number", NullValueHandling = NullValueHandling.Ignore)]
		public string Number {
			get;
			set;
		}

		#endregion
	}
}
