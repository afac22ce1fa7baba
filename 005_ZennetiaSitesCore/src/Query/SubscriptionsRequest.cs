/*
 * Asks for subscriptions by bundle name; the name list is omitted when null.
 */
namespace Zennetia.Sites.Core.Query
{
	public class SubscriptionsRequest
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "subscriptionBundleNames",
			NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string[] SubscriptionBundleNames
		{
			get;
			set;
		}
	}
}
