/*
 * Street whose bounding box, flags, links and points are read from serialized data instead of
 * being computed locally.
 */
using System;
using System.Runtime.Serialization;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	[JSONSerializable]
	[Unobfuscated]
	internal class RemoteStreet : Street
	{
	    [Serialize(SerializeAs = "m_BoundingBox")]
        private Rectangle _boundingBox;
	    /// <summary>
	    /// Copies links and points element by element from object arrays. Names come from the first
	    /// link, so at least one link is required.
	    /// </summary>
	    public void Deserialize(SerializationInfo info, StreamingContext context)
		{
			_boundingBox = (Rectangle)info.GetValue("BoundingBox", typeof(Rectangle));
			Flags = info.GetInt32("Flags");

			var ls = (object[])info.GetValue("links", typeof(object[]));
			_links = new StreetLink[ls.Length];

			for (var i = 0; i < ls.Length; i++)
				_links[i] = (StreetLink)ls[i];

			Names = _links[0].Names;

			var pts = (object[])info.GetValue("Points", typeof(object[]));
			Points = new LatLon[pts.Length];

			for (var i = 0; i < pts.Length; i++)
				Points[i] = (LatLon)pts[i];
		}

		/// <summary>
		/// Returns the stored bounding box rather than deriving it from the points.
		/// </summary>
		public override Rectangle BoundingBox
		{
			get { return _boundingBox; }
		}

		public RemoteStreet() : base() {}
	}
}
