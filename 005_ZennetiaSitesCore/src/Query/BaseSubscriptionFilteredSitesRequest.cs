/*
 * Adds a subscription filter to site requests: a list of specifiers, each handled by
 * SubscriptionSpecifierConverter, left out when null.
 */
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Query
{
	public abstract class BaseSubscriptionFilteredSitesRequest : BaseSitesRequest
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "subscriptionPredicate",
			ItemConverterType = typeof(SubscriptionSpecifierConverter), NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public ISubscriptionSpecifier[] SubscriptionPredicate
		{
			get;
			set;
		}
	}
}
