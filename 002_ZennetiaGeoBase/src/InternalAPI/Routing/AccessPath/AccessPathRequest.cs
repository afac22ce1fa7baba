using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.InternalAPI.Routing.AccessPath
{
	/// <summary>
	/// The information required to represent an access path.
	/// </summary>
	[JSONSerializable]
	public class AccessPathRequest
	{
		/// <summary>
		/// The types of access path.
		/// Approach: Vehicle is approaching stop location.
		/// Departure: vehicle is leaving the stop location.
		/// Bidirectional: Access path is either.
		/// </summary>
		public enum Type
		{
			Invalid,
			Approach,
			Departure,
			Bidirectional,
		};

		/// <summary>
		/// The type of the access path.
		/// </summary>
		[Serialize]
		public Type PathType;

		/// <summary>
		/// The id of this access path.
		/// </summary>
		[Serialize]
		[OptionalMember]
		public string Id { get; private set; }

		/// <summary>
		/// The control points that this access pass must travel through.
		/// </summary>
		[Serialize]
		public List<RequestPoint> ControlPoints;

		/// <summary>
		/// The stop point for this access path.
		/// </summary>
		[Serialize]
		public LatLon StopLocation { get; private set; }

		/// <summary>
		/// Checks whether the the request path is an Approach, such that a vehicle is approaching the stop.
		/// </summary>
		/// <value>true if the request path type is Approach or Bidirectional; otherwise, false.</value>
		public bool IsApproach
		{
			get { return PathType == Type.Approach || PathType == Type.Bidirectional; }
		}

		/// <summary>
		/// Checks whether the access path is a Departure, such that a vehicle is leaving the stop
		/// </summary>
		/// <value>true if the request path type is Departure or Bidirectional; otherwise, false.</value>
		public bool IsDeparture
		{
			get { return PathType == Type.Departure || PathType == Type.Bidirectional; }
		}

		/// <summary>
		/// The minimum distance in metres that control points are considered unique. 
		/// Points within this threshold will be merged to a single point.
		/// </summary>
		[Serialize]
		[OptionalMember]
		public float MergeControlPointsThresholdMeter = 5;

		/// <summary>
		/// The Minimum version required to use request.
		/// </summary>
		public readonly Version MinVersion = InternalJSONFormatter.MIN_VERSION_4_3_0_0;

		/// <summary>
		/// Creates an empty AccessPathRequest.
		/// </summary>
		public AccessPathRequest()
		{
			// Id and StopLocation get non-null values here, but ControlPoints stays null until it
			// is set.
			Id = string.Empty;
			PathType = Type.Invalid;
			StopLocation = LatLon.Empty;
		}

		/// <summary>
		/// Creates an AccessPathRequest.
		/// </summary>
		/// <param name="id">The id of this access path.</param>
		/// <param name="type">The type of access path.</param>
		/// <param name="stopLocation">The stop point for the access path.</param>
		/// <param name="controlPoints">The control points this access path must travel through.</param>
		public AccessPathRequest(string id, Type type, LatLon stopLocation, List<RequestPoint> controlPoints)
		{
			Id = id;
			PathType = type;
			StopLocation = stopLocation;
			ControlPoints = controlPoints;
		}

		/// <summary>
		/// Creates an AccessPathRequest.
		/// </summary>
		/// <param name="id">The id of this access path.</param>
		/// <param name="type">The type of access path.</param>
		/// <param name="stopLocation">The stop point for the access path.</param>
		/// <param name="controlPoints">The control points this access path must travel through.</param>
		/// <param name="mergeControlPointsThresholdMeter">The minimum distance in metres that control points are considered unique.
		/// Points within this threshold will be merged to a single point.</param>
		public AccessPathRequest(string id, Type type, LatLon stopLocation, List<RequestPoint> controlPoints, float mergeControlPointsThresholdMeter)
		{
			Id = id;
			PathType = type;
			StopLocation = stopLocation;
			ControlPoints = controlPoints;
			MergeControlPointsThresholdMeter = mergeControlPointsThresholdMeter;
		}

		/// <summary>
		/// Gets a clone of this request with the specified PathType
		/// </summary>
		public AccessPathRequest GetRequest(Type type)
		{
			AccessPathRequest newRequest = null;
			if (PathType == type)
			{
				// Returns this same instance rather than a copy, so changes to the result also
				// change this request.
				newRequest = this;
			}
			else if (PathType == Type.Bidirectional)
			{
				if (type == Type.Approach || type == Type.Departure)
				{
					// Control points are copied so that changes to the new request's list leave
					// this one untouched.
					newRequest = new AccessPathRequest(Id, type, StopLocation, CloneControlPoints(), MergeControlPointsThresholdMeter);
				}
			}
			return newRequest;
		}

		private List<RequestPoint> CloneControlPoints()
		{
			List<RequestPoint> copy = new List<RequestPoint>();
			foreach (RequestPoint point in ControlPoints)
			{
				copy.Add(new RequestPoint(point.LatLon, point.SnapBehavior, point.SnapStreetLinkThresholdMeter));
			}
			return copy;
		}

		internal void CheckForErrors()
		{
			// Exactly one of IsApproach and IsDeparture must hold, so this rejects both Invalid
			// (neither) and Bidirectional (both); a bidirectional request must first be split with
			// GetRequest.
			if (IsApproach == IsDeparture)
			{
				throw new InvalidOperationException("AccessPath must be either an approach or a departure.");
			}

			LatLon lastPoint = LatLon.Empty;
			foreach (RequestPoint point in ControlPoints)
			{
				// The Empty check lets the first point through, since lastPoint starts as Empty;
				// only neighbouring points are compared, so a point may repeat if others lie
				// between.
				if (lastPoint != LatLon.Empty && lastPoint.Equals(point.LatLon))
				{
					throw new InvalidOperationException("ControlPoints must not contain sequential duplicates.");
				}
				lastPoint = point.LatLon;
			}

			// This indexes the first and last point, so an empty ControlPoints list throws here
			// rather than with the messages in this method.
			if (ControlPoints[0].LatLon != StopLocation && ControlPoints[ControlPoints.Count - 1].LatLon != StopLocation)
			{
				throw new InvalidOperationException("Control points must either begin or end at the stop");
			}

			if (StopLocation == LatLon.Empty)
			{
				throw new InvalidOperationException("Stop location can't be empty.");
			}

			// Starts at 1 because an Insert point is allowed only as the first stored point,
			// whatever the direction of travel.
			for (int i = 1; i < ControlPoints.Count; i++)
			{
				if (ControlPoints[i].SnapBehavior == RequestPoint.Snap.Insert)
				{
					throw new InvalidOperationException(
						string.Format(
							"'Insert' RequestPoint is only allowed at the start not position {0} of {1}.",
							i + 1, ControlPoints.Count)
						);
				}
			}
		}

		internal bool NeedsReversal(bool towardStop)
		{
			// Travelling toward the stop must end at it, so a list that begins at the stop is
			// walked backwards; leaving the stop must begin at it, so a list that ends there is
			// reversed.
			return (towardStop && StopLocation == ControlPoints[0].LatLon)
				|| (!towardStop && StopLocation == ControlPoints[ControlPoints.Count - 1].LatLon);
		}

		internal IEnumerable<RequestPoint> GetEnumerator(bool towardStop)
		{
			int start = 0;
			int end = ControlPoints.Count;
			int step = 1;

			if (NeedsReversal(towardStop))
			{
				// For a reversed walk over 3 points, idx goes 2, 1, 0 and stops at -1; an empty
				// list gives start -1 equal to end, so nothing is yielded.
				start = end - 1;
				end = -1;
				step = -1;
			}

			for (int idx = start; idx != end; idx += step)
			{
				yield return ControlPoints[idx];
			}
		}

		internal XmlElement GetXml(XmlDocument doc)
		{
			var pathNode = doc.CreateElement("AccessPathRequest");

			var idAttribute = doc.CreateAttribute("Id");
			idAttribute.Value = Id;
			pathNode.Attributes.Append(idAttribute);

			var typeAttribute = doc.CreateAttribute("PathType");
			typeAttribute.Value = PathType.ToString();
			pathNode.Attributes.Append(typeAttribute);

			var stopLocationAttribute = doc.CreateAttribute("StopLocation");
			stopLocationAttribute.Value = StopLocation.ToStringWithZ();
			pathNode.Attributes.Append(stopLocationAttribute);

			foreach (var cp in ControlPoints)
			{
				var lastChild = cp.GetXml(doc);
				pathNode.AppendChild(lastChild);
			}

			return pathNode;
		}

		internal AccessPathRequest(XmlElement pathNode)
		{
			// The XML carries no merge threshold, so a request read back keeps the default of 5
			// metres.
			Id = pathNode.GetAttribute("Id");

			var pathTypeStr = pathNode.GetAttribute("PathType");
			// Parsing ignores case; a missing or unknown PathType attribute throws instead of
			// falling back to Invalid.
			PathType = (Type)Enum.Parse(PathType.GetType(), pathTypeStr, true);

			var stopLocStr = pathNode.GetAttribute("StopLocation");
			StopLocation = new LatLon(stopLocStr);

			ControlPoints = new List<RequestPoint>();
			// Text or comment child nodes would fail the cast to XmlElement, so only element
			// children are expected here.
			foreach (XmlElement elem in pathNode.ChildNodes)
			{
				if (elem.Name == "RequestPoint")
				{
					ControlPoints.Add(new RequestPoint(elem));
				}
			}
		}

		/// <summary>
		/// Gets the control points that this path uses ordered according to the direction of the path
		/// </summary>
		/// <returns>The ordered control points that this path uses</returns>
		public List<RequestPoint> GetControlPointsOrderedFromStop()
		{
			var copy = ControlPoints;
			// If neither end matches the stop, or the list is empty, a copy is returned in stored
			// order.
			if (copy.Count != 0)
			{
				if (copy[0].LatLon == StopLocation)
				{
					// A new list is returned each time, so the caller may reorder it; the points
					// themselves are shared.
					return new List<RequestPoint>(copy);
				}
				else if (copy[copy.Count - 1].LatLon == StopLocation)
				{
					var outputList = new List<RequestPoint>(copy);
					outputList.Reverse();
					return outputList;
				}
			}
			return new List<RequestPoint>(copy);
		}

		/// <summary>
		/// Returns whether or not two points are within or equal to the merge distance.
		/// </summary>
		public bool PointsWithinMergeDistance(PathPoint p1, PathPoint p2)
		{
			// The comparison includes equality: with the default of 5, points exactly 5 metres
			// apart count as within merge distance.
			return p1.Point.DistanceTo(p2.Point, DistanceUnit.METERS) <= MergeControlPointsThresholdMeter;
		}
	}
}
