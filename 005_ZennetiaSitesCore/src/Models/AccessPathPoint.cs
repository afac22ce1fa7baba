using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zennetia.GeoBase;
using Zennetia.GeoBase.InternalAPI.Routing.AccessPath;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Models
{
	/// <summary>
	/// One point on an access path. Link ids default to LINK_ID_OFFROAD so that a JSON document
	/// that omits them, or sends null, still gives offroad links.
	/// </summary>
	public class AccessPathPoint : IAccessPathPoint
	{
		/// <summary>
		///   LINK_ID_OFFROAD is reserved "Offroad" value for <see cref="PreviousLinkId" /> and <see cref="NextLinkId" />.
		/// </summary>
		public const ulong LINK_ID_OFFROAD = 1UL;


		// Cannot mutate the LINK_ID_OFFROAD static field during a json deserialization.
		// Our API endpoints modifies access paths in certain cases.
		// Instead use mutatable fields that default to LINK_ID_OFFROAD.
		// When serializing from c#, consumers must respect the LINK_ID_OFFROAD constant.
		// When deserializing from json, also use that constant for any missing or null values.
		private ulong _previousLinkId = LINK_ID_OFFROAD;
		private ulong _nextLinkId = LINK_ID_OFFROAD;


		[JsonConstructor]
		public AccessPathPoint(IAccessPathPoint source = null)
		{
			if (source != null) {
				Point = source.Point;
				PointType = source.PointType;
				IsOnStreet = source.IsOnStreet;
				IsKeyPoint = source.IsKeyPoint;
				PreviousLinkId = source.PreviousLinkId;
				NextLinkId = source.NextLinkId;
			}
			else {
				// Set explicitly even though the fields already default to LINK_ID_OFFROAD, so
				// that a parameterless construction ends up offroad on both sides.
				PreviousLinkId = LINK_ID_OFFROAD;
				NextLinkId = LINK_ID_OFFROAD;
			}
		}

		[JsonProperty("point", Required = Required.Always)]
		[JsonConverter(typeof (LatLonConverter))]
		public LatLon Point {
			get;
			set;
		}

		[JsonProperty("pointType", Required = Required.Always)]
		[JsonConverter(typeof (StringEnumConverter))]
		public PathPoint.PointType PointType {
			get;
			set;
		}

		[JsonProperty("isOnStreet", Required = Required.Always)]
		public bool IsOnStreet {
			get;
			set;
		}

		[JsonProperty("isKeyPoint", Required = Required.Always)]
		public bool IsKeyPoint {
			get;
			set;
		}

		/// <summary>
		/// Null or missing in JSON leaves the field at its LINK_ID_OFFROAD default, because the
		/// setter is never called.
		/// </summary>
		[JsonProperty("previousLinkId", NullValueHandling = NullValueHandling.Ignore)]
		public ulong PreviousLinkId
		{
			get { return _previousLinkId; }
			set { _previousLinkId = value; }
		}

		[JsonProperty("nextLinkId", NullValueHandling = NullValueHandling.Ignore)]
		public ulong NextLinkId
		{
			get { return _nextLinkId; }
			set { _nextLinkId = value; }
		}
	}
}
