using System;
using Newtonsoft.Json;

namespace Zennetia.Sites.Core.Models
{
	/// <summary>
	/// Bookkeeping data of a site; the copy constructor copies every value, and the Path array by
	/// reference.
	/// </summary>
	public class InternalSiteData : IInternalSiteData
	{
		/// <summary>
		/// Json.NET has no JSON member for source, so it passes null and then sets the properties.
		/// </summary>
		[JsonConstructor]
		public InternalSiteData(IInternalSiteData source = null)
		{
			// With a null source every value stays null.
			if (source != null) {
				UserId = source.UserId;
				UpdatedByUserId = source.UpdatedByUserId;
				CustomerId = source.CustomerId;
				// Path is shared, not copied: changing an element changes the source's array too.
				Path = source.Path;
				CopiedFromMapMarkerId = source.CopiedFromMapMarkerId;
				Rights = source.Rights;
				MarkerTypeId = source.MarkerTypeId;
				PrimaryCategoryId = source.PrimaryCategoryId;
				PrimaryCategoryName = source.PrimaryCategoryName;
				PrimaryCategoryType = source.PrimaryCategoryType;
				TerritoryId = source.TerritoryId;
				TerritoryName = source.TerritoryName;
				CreateTime = source.CreateTime;
				UpdateTime = source.UpdateTime;
			}
		}

		/// <summary>
		/// Every value is optional: null is left out on write and an absent one reads as null.
		/// </summary>
		[JsonProperty("userId", NullValueHandling = NullValueHandling.Ignore)]
		public ulong? UserId { get; set; }

		[JsonProperty("updatedByUserId", NullValueHandling = NullValueHandling.Ignore)]
		public ulong? UpdatedByUserId { get; set; }

		[JsonProperty("customerId", NullValueHandling = NullValueHandling.Ignore)]
		public ulong? CustomerId { get; set; }

		[JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
		public ulong[] Path { get; set; }

		[JsonProperty("copiedFromMapMarkerId", NullValueHandling = NullValueHandling.Ignore)]
		public ulong? CopiedFromMapMarkerId { get; set; }

		[JsonProperty("rights", NullValueHandling = NullValueHandling.Ignore)]
		public int? Rights { get; set; }

		[JsonProperty("markerTypeId", NullValueHandling = NullValueHandling.Ignore)]
		public ulong? MarkerTypeId { get; set; }

		[JsonProperty("primaryCategoryId", NullValueHandling = NullValueHandling.Ignore)]
		public ulong? PrimaryCategoryId { get; set; }

		[JsonProperty("primaryCategoryName", NullValueHandling = NullValueHandling.Ignore)]
		public string PrimaryCategoryName { get; set; }

		[JsonProperty("primaryCategoryType", NullValueHandling = NullValueHandling.Ignore)]
		public string PrimaryCategoryType { get; set; }

		[JsonProperty("territoryId", NullValueHandling = NullValueHandling.Ignore)]
		public Guid? TerritoryId { get; set; }

		[JsonProperty("territoryName", NullValueHandling = NullValueHandling.Ignore)]
		public string TerritoryName { get; set; }

		[JsonProperty("createTime", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? CreateTime { get; set; }

		[JsonProperty("updateTime", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? UpdateTime { get; set; }
	}
}
