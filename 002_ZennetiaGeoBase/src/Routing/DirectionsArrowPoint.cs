/*
 * A route point named by a movement node and an index into that node's outbound points, with index
 * 0 standing for the node's own location. Inbound and Outbound find the neighbouring point on
 * demand: the previous or next index on the same node, or else a point on the previous or next
 * node. Each getter builds the segment between the two points and stores it on the neighbour too,
 * so the neighbour does not rebuild it. Setting either property marks it as calculated, even when
 * the value is null.
 */
using System;
using Zennetia.GeoBase.Geometry;

namespace Zennetia.GeoBase.Routing
{
	class DirectionsArrowPoint
	{
		public MovementNode Node;

		public int Index;
		public DirectionsArrowPoint(MovementNode node, int index)
		{
			Node = node;
			Index = index;
		}

		public LatLon Location
		{
			get
			{
				// Index 0 reads the node location instead of OutboundPoints[0].
				if (Index == 0)
					return Node.Location;
				else
					return Node.OutboundPoints[Index];
			}
		}

		/// <summary>
		/// The flags record that the lookup ran, because null is a valid answer here and cannot
		/// mark an unset cache.
		/// </summary>
		DirectionsArrowSegment inbound;
		bool inboundCalculated;
		DirectionsArrowSegment outbound;
		bool outboundCalculated;

		public DirectionsArrowSegment Inbound
		{
			get
			{
				if (!inboundCalculated)
				{
					DirectionsArrowPoint ptA = null;

					// Another point on the same node
					if (Index > 0)
					{
						ptA = new DirectionsArrowPoint(Node, Index - 1);
					}
					else if (Node.Prev != null)
					{
						// On the previous node the point at Length - 2 is taken and the last one
						// is skipped, mirroring Outbound. For example, Length 4 gives index 2.
						if (Node.Prev.OutboundPoints.Length > 2)
						{
							ptA = new DirectionsArrowPoint(Node.Prev, Node.Prev.OutboundPoints.Length - 2);
						}
						else
							// If we arent adding a single sized segment on to the prev node
							if (Node.Prev.OutboundPoints.Length == 2 && !Node.Prev.OutboundPoints[0].EqualsNoZ(Node.Prev.OutboundPoints[1]))
							{
								ptA = new DirectionsArrowPoint(Node.Prev, 0);
							}
					}

					if (ptA != null)
						ptA.Outbound = inbound = new DirectionsArrowSegment(ptA, this);

					inboundCalculated = true;
				}

				return inbound;
			}
			set
			{
				inbound = value;
				inboundCalculated = true;
			}
		}
		public DirectionsArrowSegment Outbound
		{
			get
			{
				if (!outboundCalculated)
				{
					DirectionsArrowPoint ptB = null;

					if (Node.Next != null)
					{
						// Example with Length 4: indices 0 and 1 step to Index + 1, and index 2
						// fails 4 < 4 and jumps to index 0 of the next node.
						if (Index + 2 < Node.OutboundPoints.Length)
						{
							ptB = new DirectionsArrowPoint(Node, Index + 1);
						}
						else
							if (Node.OutboundPoints.Length > 2 || (Node.OutboundPoints.Length == 2 && !Node.OutboundPoints[0].EqualsNoZ(Node.OutboundPoints[1])))
							{
								ptB = new DirectionsArrowPoint(Node.Next, 0);
							}

					}

					if (ptB != null)
						ptB.Inbound = outbound = new DirectionsArrowSegment(this, ptB);

					outboundCalculated = true;
				}

				return outbound;
			}
			set
			{
				outbound = value;
				outboundCalculated = true;
			}
		}
	}
}
