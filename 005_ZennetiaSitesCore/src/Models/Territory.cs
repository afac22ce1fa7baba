using System;
using Newtonsoft.Json;

namespace Zennetia.Sites.Core.Models
{
	public class Territory : ITerritory
	{
		/// <summary>
		/// Id is always written; only Name is left out when null.
		/// </summary>
		[JsonProperty("id")]
		public Guid Id { get; set; }

		[JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; set; }
	}
}
