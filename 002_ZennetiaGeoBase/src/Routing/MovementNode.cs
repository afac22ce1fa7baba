using System;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Represents a location on a route.
	/// </summary>
	public class MovementNode
	{
		/// <summary>
		/// Both the intersection and the neighbouring nodes are held weakly, so a node does not
		/// keep route data alive by itself.
		/// </summary>
		private WeakReference _weakInterDescRef;
		public IntersectionDescription interDesc
		{
			get
			{
				if (_weakInterDescRef == null || !_weakInterDescRef.IsAlive)
					return null;

				return (IntersectionDescription) _weakInterDescRef.Target;
			}

			set
			{
				_weakInterDescRef = new WeakReference(value);
			}
		}

		private WeakReference _weakM_nextRef;
		private MovementNode m_next
		{
			get
			{
				if (_weakM_nextRef == null || !_weakM_nextRef.IsAlive)
					return null;

				return (MovementNode) _weakM_nextRef.Target;
			}

			set
			{
				_weakM_nextRef = new WeakReference(value);
			}
		}
		
		private WeakReference _weakM_prevRef;
		private MovementNode m_prev
		{
			get
			{
				if (_weakM_prevRef == null || !_weakM_prevRef.IsAlive)
					return null;

				return (MovementNode) _weakM_prevRef.Target;
			}

			set
			{
				_weakM_prevRef = new WeakReference(value);
			}
		}

		/// <summary>
		/// Zero-based index of this node in a Route's <see cref="Route.DrivingDirections.Locations">Locations</see> list.
		/// </summary>
		public int LocationIndex
		{
			get
			{
				return interDesc.LocationIndex;
			}
		}

		/// <summary>
		/// The location of this node. Equal to <see cref="Route.DrivingDirections.Locations">Locations</see>[<see cref="LocationIndex">LocationIndex</see>].
		/// </summary>
		public LatLon Location
		{
			get
			{
				return interDesc.loc;
			}
		}

		/// <summary>
		/// Created lazily. The node already attached to the next intersection is reused, so each
		/// intersection maps to at most one live node.
		/// </summary>
		public MovementNode Next
		{
			get
			{
				if (m_next == null && interDesc.next != null)
					if (interDesc.next.Node != null)
						m_next = interDesc.next.Node;
					else
						m_next = new MovementNode(interDesc.next);

				return m_next;
			}
		}

		public MovementNode Prev
		{
			get
			{
				if (m_prev == null && interDesc.last != null)
					if (interDesc.last.Node != null)
						m_prev = interDesc.last.Node;
					else
						m_prev = new MovementNode(interDesc.last);

				return m_prev;
			}
		}

		/// <summary>
		/// A list of points that represents the path of the outbound link.
		/// The first element is <see cref="Location"/>.
		/// </summary>
		/// <remarks>Can be null</remarks>
		public LatLon[] OutboundPoints
		{
			get
			{
				if (interDesc.outbound == null) return null;

				return interDesc.outbound.points;
			}
		}

		/// <summary>
		/// A list of points that represents the path of the inbound link.
		/// The first element is <see cref="Location"/>, which will be the same as <see cref="InboundPoints"/>[n-1], where n = <see cref="InboundPoints"/>.Length.
		/// </summary>
		/// <remarks>Can be null</remarks>
		public LatLon[] InboundPoints
		{
			get
			{
				if (interDesc.inbound == null) return null;

				return interDesc.inbound.points;
			}
		}

		/// <summary>
		/// Registers itself as the intersection's node before linking, so neighbours built later
		/// find and reuse it.
		/// </summary>
		internal MovementNode(IntersectionDescription idesc)
		{
			this.interDesc = idesc;
			interDesc.Node = this;
			m_next = interDesc.next != null ? interDesc.next.Node : null;
			m_prev = interDesc.last != null ? interDesc.last.Node : null;
		}

		public IntersectionDescription Inter
		{
			get { return interDesc; }
		}
	}
}
