/*
 * Picks a subscription by an optional id and an optional set of tag ids, each left out of JSON
 * when null.
 */
namespace Zennetia.Sites.Core.Query
{
	public class SubscriptionSpecifier : ISubscriptionSpecifier
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "subscriptionId", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public ulong? SubscriptionId
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "tagIds", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public ulong[] TagIds
		{
			get;
			set;
		}
	}
}
