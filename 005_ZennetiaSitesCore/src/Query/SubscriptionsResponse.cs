/*
 * Response carrying subscriptions, each read by SubscriptionConverter.
 */
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Query
{
	public class SubscriptionsResponse : BaseResponse, ISubscriptionsResponse
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "subscriptions", 
			ItemConverterType = typeof(SubscriptionConverter),
			NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public Models.ISubscription[] Subscriptions
		{
			get;
			set;
		}

		/// <summary>
		/// Calls the base step first so Errors is also filled, then replaces a null list with an
		/// empty array.
		/// </summary>
		public override void InitialiseMembersIfNull()
		{
			base.InitialiseMembersIfNull();
			if (Subscriptions == null)
			{
				Subscriptions = new Models.ISubscription[0];
			}
		}
	}
}
