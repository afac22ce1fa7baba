using System;

namespace Zennetia.Sites.Core.Models
{
    /// <summary>
    /// Bookkeeping data for a site. Every field is optional and may be left out.
    /// </summary>
    public interface IInternalSiteData
    {
        ulong? UserId { get; }
        ulong? UpdatedByUserId { get; }
        ulong? CustomerId { get; }
        ulong[] Path { get; }
        ulong? CopiedFromMapMarkerId { get; }
        int? Rights { get; }

        /// <summary>
        /// The main type this site is viewed as, may be a marker type the client doesn't 
        /// recognise, UI should default to something like pin as a fall back on these
        /// </summary>
        ulong? MarkerTypeId { get; }

        /// <summary>
        /// Marker Category is a simpler register of the markers type, intended to provide
        /// clients with a more user friendly way of viewing the types. UI should consider
        /// using the icon from this category as a fall back when the marker type is not
        /// recognised
        /// </summary>
        ulong? PrimaryCategoryId { get; }
        /// <summary>
        /// The category name and type travel with the id, so clients can show the category without
        /// loading it.
        /// </summary>
        string PrimaryCategoryName { get; }
        string PrimaryCategoryType { get; }

        /// <summary>
        /// The territory name travels with the id for the same reason.
        /// </summary>
        Guid? TerritoryId { get; }
        string TerritoryName { get; }

        DateTime? CreateTime { get; }
        DateTime? UpdateTime { get; }
    }
}
