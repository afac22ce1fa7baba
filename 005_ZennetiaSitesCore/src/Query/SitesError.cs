/*
 * One error in a response: an optional entity id and a message, each left out of JSON when null.
 */
namespace Zennetia.Sites.Core.Query
{
	public class SitesError : ISitesError
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "entityId", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public ulong? EntityId
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "errorMessage", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string ErrorMessage
		{
			get;
			set;
		}
	}
}
