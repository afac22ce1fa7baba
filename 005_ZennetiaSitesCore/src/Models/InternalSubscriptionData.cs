using System;
using Newtonsoft.Json;

namespace Zennetia.Sites.Core.Models
{
	public class InternalSubscriptionData : IInternalSubscriptionData
	{
		/// <summary>
		/// All four values are optional: nulls are left out on write, absent ones read as null.
		/// </summary>
		[JsonProperty("customerId", NullValueHandling = NullValueHandling.Ignore)]
		public ulong? CustomerId { get; set; }

		[JsonProperty("userId", NullValueHandling = NullValueHandling.Ignore)]
		public ulong? UserId { get; set; }

		[JsonProperty("createTime", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? CreateTime { get; set; }

		[JsonProperty("updateTime", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? UpdateTime { get; set; }
	}
}
