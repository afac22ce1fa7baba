using System;
using System.Linq;
using Newtonsoft.Json;
using Zennetia.GeoBase;
using Zennetia.GeoBase.InternalAPI.Routing.AccessPath;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Models
{
	/// <summary>
	/// Data model for one access path, serialized to JSON. Approach and departure point lists are
	/// optional; the copy constructor wraps each source point in a new AccessPathPoint, so the
	/// arrays are new but the points' LatLon values come from the source.
	/// </summary>
	public class AccessPath : IAccessPath
	{
		[JsonConstructor]
		public AccessPath(IAccessPath source = null)
		{
			// A null source leaves every member at its default, which is what the JSON
			// deserializer relies on before it fills the properties.
			if (source != null) {
				Id = source.Id;
				OriginLocationId = source.OriginLocationId;
				RemoteLocationId = source.RemoteLocationId;

				if (source.ApproachPoints != null) {
					ApproachPoints = source.ApproachPoints.Select(item => new AccessPathPoint(item)).ToArray();
				}
				if (source.DeparturePoints != null) {
					DeparturePoints = source.DeparturePoints.Select(item => new AccessPathPoint(item)).ToArray();
				}
			}
		}

		/// <summary>
		///   The id of the access path creator instructed to create this path.
		/// </summary>
		[JsonProperty("id", Required = Required.Always)]
		public string Id {
			get;
			set;
		}

		/// <summary>
		///   The location used as the start and/or end points of the path.
		/// </summary>
		[JsonProperty("originLocationId", Required = Required.Always)]
		public Guid OriginLocationId {
			get;
			set;
		}

		/// <summary>
		/// Never written to or read from JSON, so a deserialized path always has a null
		/// RemoteLocationId.
		/// </summary>
		[JsonIgnore]
		public Guid? RemoteLocationId {
			get;
			set;
		}

		/// <summary>
		///   The points which make up the access path used when approaching a location.
		/// </summary>
		[JsonProperty("approach",
						ItemConverterType = typeof (AccessPathPointConverter),
						NullValueHandling = NullValueHandling.Ignore)]
		public IAccessPathPoint[] ApproachPoints {
			get;
			set;
		}

		/// <summary>
		///   The points which make up the access path used when leaving a location.
		/// </summary>
		[JsonProperty("departure",
						ItemConverterType = typeof (AccessPathPointConverter),
						NullValueHandling = NullValueHandling.Ignore)]
		public IAccessPathPoint[] DeparturePoints {
			get;
			set;
		}

		[JsonProperty("snapBehaviours", NullValueHandling = NullValueHandling.Ignore)]
		public RequestPoint.Snap[] SnapBehaviours
		{
			get;
			set;
		}

		/// <summary>
		/// True only when at least one approach point exists; a null or empty array both give
		/// false.
		/// </summary>
		public bool IsApproach
		{
			get { return ApproachPoints != null && ApproachPoints.Any(); }
		}

		public bool IsDeparture
		{
			get { return DeparturePoints != null && DeparturePoints.Any(); }
		}
	}
}
