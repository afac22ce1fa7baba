using System;
using Newtonsoft.Json;
using Zennetia.GeoBase;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Models
{
	public class Gate : IGate
	{
		[JsonProperty("id")]
		public Guid Id { get; set; }

		/// <summary>
		/// Location is written and read through LatLonConverter, not LatLon's default form.
		/// </summary>
		[JsonProperty("location")]
		[JsonConverter(typeof(LatLonConverter))]
		public LatLon Location { get; set; }
	}
}
