/*
 * Models a point on a street link that is not a real intersection, built from a geocoded address
 * plus extra link data, and builds polylines for route legs that start or end there. SetInfo must
 * run before the link, segment and address values mean anything. PointsToEnd cuts a link's points
 * between this point and an endpoint intersection, and falls back to PointsTo. PointsTo walks a
 * shared link's vertices by segment index, or draws a straight line between the two points.
 * StopIntersection adds a route stop that supplies the directions address.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	internal class VirtualIntersection : Intersection
	{
		/// <summary>
		/// Null until GeoCodeAddress is first read; it then holds the conversion of _infoGba.
		/// </summary>
		internal AddressEx _gcAddress;
		uint _infoLinkNo;
		FeatureInfo _infoLinkId;
		int _infoOnSegment;
		GBMarshalHelper.gb_address _infoGba;

		internal VirtualIntersection()
		{
		}

		public AddressEx GeoCodeAddress
		{
			get
			{
				if (_gcAddress == null)
				{
					// SetInfo does not clear this cache, so once it is filled, a later SetInfo
					// does not change the returned address.
					_gcAddress = GBMarshalHelper.gb_addressToAddressEx(_infoGba);
				}

				return _gcAddress;
			}
		}

		public uint GeiLinkNo
		{
			get { return _infoLinkNo; }
		}

		public FeatureInfo GbaLinkId
		{
			get { return _infoLinkId; }
		}

		public int GeiOnSegment
		{
			get { return _infoOnSegment; }
		}

		public void SetInfo(GBMarshalHelper.gb_address gba, GBMarshalHelper.geocode_extra_info gei)
		{
			// The link id comes from the address's offset field.
			_infoLinkId = gba.offset;
			_infoLinkNo = gei.link_no;
			_infoOnSegment = gei.on_segment;
			_infoGba = gba;
		}

		public LatLon[] PointsToEnd(FeatureInfo linkStreet, ushort linkNo, Intersection start, Intersection target)
		{
			LocalStreetLink lsl = LocalStreetLink.GetStreetLink(linkStreet, linkNo);

			return PointsToEnd(lsl, start, target);
		}

		internal LatLon[] PointsToEnd(LocalStreetLink lsl, Intersection start, Intersection target)
		{
			LatLon p0 = start.Location.WithNoOverlay;
			LatLon p1 = target.Location.WithNoOverlay;

			LatLon l0 = lsl.Points[0];
			LatLon l1 = lsl.Points[lsl.Points.Length - 1];

			// An exact match returns the link's own array, not a copy.
			if (l0 == p0 && l1 == p1)
			{
				return lsl.Points;
			}
			else if (l0 == p1 && l1 == p0)
			{
				// Reversed
				LatLon[] res = new LatLon[lsl.Points.Length];
				int i = lsl.Points.Length - 1;
				foreach (var k in lsl.Points)
				{
					res[i--] = k;
				}

				return res;
			}
			else
			{
				int closestIndex;
				// closestIndex is the vertex index that MathUtil.Distance reports for Location on
				// the link.
				MathUtil.Distance(lsl.Points, out closestIndex, Location);

				// Target sits at the first vertex, so walk backward; with closestIndex 2 the
				// result is Location, pts[2], pts[1], pts[0].
				if (l0 == p1) // closestIndex is the start point
				{
					int i;
					int j = 0;
					LatLon[] res = new LatLon[closestIndex + 2];
					res[j++] = Location;
					for (i = closestIndex; i >= 0; i--)
					{
						res[j++] = lsl.Points[i];
					}
					return res;
				}
				else if (l1 == p1) // closestIndex is the last point
				{
					// Skip the next vertex when it coincides with Location; the final vertex uses
					// full equality, inner ones use EqualsNoZ.
					if (closestIndex + 1 == lsl.Points.Length - 1)
					{
						if (Location == lsl.Points[closestIndex + 1])
						{
							closestIndex++;
						}
					}
					else if (Location.EqualsNoZ(lsl.Points[closestIndex + 1]))
					{
						closestIndex++;
					}

					// With 5 points and closestIndex 1 the result is Location, p2, p3, p4.
					LatLon[] res = new LatLon[lsl.Points.Length - closestIndex];
					int j = 0;
					res[j++] = Location;
					for (int i = closestIndex + 1; i < lsl.Points.Length; i++)
					{
						res[j++] = lsl.Points[i];
					}

					return res;
				}
				else if (l0 == p0)
				{
					LatLon[] res = new LatLon[closestIndex + 2];
					int i;
					int j = 0;
					for (i = 0; i < closestIndex + 1; i++)
					{
						res[j++] = lsl.Points[i];
					}

					res[j++] = Location;

					return res;
				}
				else if (l1 == p0)
				{
					if (closestIndex + 1 == lsl.Points.Length - 1)
					{
						if (Location == lsl.Points[closestIndex + 1])
						{
							closestIndex++;
						}
					}
					else if (Location.EqualsNoZ(lsl.Points[closestIndex + 1]))
					{
						closestIndex++;
					}

					LatLon[] res = new LatLon[lsl.Points.Length - closestIndex];
					int j = 0;
					// Start at the last vertex, walk back to just after closestIndex, then end at
					// Location.
					for (int i = lsl.Points.Length - 1; i > closestIndex; i--)
					{
						res[j++] = lsl.Points[i];
					}

					res[j++] = Location;

					return res;
				}
			}

			// No link end matched either intersection; target must be a VirtualIntersection,
			// otherwise the cast throws InvalidCastException.
			return PointsTo((VirtualIntersection)target);
		}

		public LatLon[] PointsTo(VirtualIntersection other)
		{
			// Segment indices only index the same point list when both points lie on the same
			// link.
			if (GeiLinkNo == other.GeiLinkNo && GbaLinkId == other.GbaLinkId)
			{
				return PointsTo(other, LocalStreetLink.GetStreetLink(GbaLinkId, GeiLinkNo).Points);
			}
			else
			{
				return new [] { Location, other.Location };
			}
		}

		internal LatLon[] PointsTo(VirtualIntersection other, LatLon[] points)
		{
			LatLon[] res;
			if (GeiOnSegment <= other.GeiOnSegment)
			{
				// With this on segment 1 and other on 3: Location, points[2], points[3],
				// other.Location, so the length is 4.
				res = new LatLon[2 + (other.GeiOnSegment - GeiOnSegment)];
				int i = 0;
				res[i++] = Location;
				for (int j = GeiOnSegment + 1; j <= other.GeiOnSegment; j++)
				{
					res[i++] = points[j];
				}

				res[i++] = other.Location;
			}
			else
			{
				res = new LatLon[2 + (GeiOnSegment - other.GeiOnSegment)];
				int i = 0;
				res[i++] = Location;
				// Going backward includes this point's own segment start vertex: on 3 to 1 gives
				// points[3], points[2].
				for (int j = GeiOnSegment; j > other.GeiOnSegment; j--)
				{
					res[i++] = points[j];
				}

				res[i++] = other.Location;
			}

			// Remove duplicate points from start and end if exists.
			if (res.Length > 2 && res[0] == res[1])
			{
				res = ArrayUtils.ToArray(ArrayUtils.Skip(res, 1));
			}

			// The length guard keeps both end locations even when they equal their neighbouring
			// vertex.
			if (res.Length > 2 && res[res.Length - 1] == res[res.Length - 2])
			{
				res = ArrayUtils.ToArray(ArrayUtils.Take(res, res.Length - 1));
			}

			return res;
		}

		public bool StreetNameMatch(VirtualIntersection other)
		{
			// Reading GeoCodeAddress on both sides triggers their lazy conversions.
			return GeoCodeAddress.m_addr.PrimaryName == other.GeoCodeAddress.m_addr.PrimaryName;
		}
	}

	[Unobfuscated]
	class StopIntersection : VirtualIntersection
	{
		public RouteStop EndPoint;

		internal StopIntersection()
		{
		}

		public override bool IsEndPoint
		{
			get
			{
				// A stop exists only when EndPoint has been assigned.
				return EndPoint != null;
			}
		}

		public override Address DirectionsGenerationAddress
		{
			get
			{
				if (IsEndPoint)
				{
					return EndPoint.DirectionsGenerationAddress;
				}

				return base.DirectionsGenerationAddress;
			}
		}
	}
}
