/*
 * Keeps a managed map of the road network keyed by location: each node holds a native intersection
 * pointer and an array of outgoing links. A second map holds virtual intersections, and a
 * five-entry most-recently-used list holds Intersection objects. Lookups check that list first,
 * then the virtual map, and only then rebuild a real Intersection from the node's stored pointer.
 * That pointer is passed on only while nativeNetworkAvailable is true; Clear sets the flag and
 * MarkInvalidPtrs resets it. The native routing object is held through a weak reference, so it
 * reads as null once collected.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	internal class Network
	{
		/// <summary>
		/// A null OutgoingLinks reads as an empty array in GetExistingOutgoingLinks, while a
		/// missing node reads as null.
		/// </summary>
		class NetworkNode
		{
			public IntPtr InterPtr;
			public Intersection.Link[] OutgoingLinks;

			public NetworkNode()
			{
				InterPtr = IntPtr.Zero;
				OutgoingLinks = null;
			}

			/// <summary>
			/// Returns a new list copy each time; OutgoingLinks must be non-null first, which
			/// AddLink makes sure of.
			/// </summary>
			public List<Intersection.Link> OutgoingLinksList
			{
				get { return new List<Intersection.Link>(OutgoingLinks); }
			}
		}

		// Adding this weakreference makes the class serializable. This property does not survive serilization.
		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		IRouting NativeRouting
		{
			// Null when the reference was never set or its target has been collected.
			get { return _weakNativeRoutingRef == null || !_weakNativeRoutingRef.IsAlive ? null : (IRouting)_weakNativeRoutingRef.Target; }
			set { _weakNativeRoutingRef = new WeakReference(value); }
		}
		WeakReference _weakNativeRoutingRef;


		/// <summary>
		/// One node per known location; virtual intersections are also kept in the second map under
		/// the same location.
		/// </summary>
		Dictionary<LatLon, NetworkNode> network;
		Dictionary<LatLon, Intersection> virtualIntersections;

		NetworkNode GetNode(LatLon key)
		{
			NetworkNode node;
			network.TryGetValue(key, out node);
			return node;
		}

		/// <summary>
		/// Most recent first; its length is capped at cacheSize.
		/// </summary>
		LinkedList<Intersection> interCache;

		const uint cacheSize = 5;

		/// <summary>
		/// Check whether the native network is available to access through this class, which
		/// may not be the case after deserializing, or if the RoutingEngine has been reinitialized.
		/// </summary>
		internal bool nativeNetworkAvailable { get; private set; }

		Network()
			: this(null)
		{
		}

		internal Network(IRouting routing)
		{
			network = new Dictionary<LatLon, NetworkNode>();
			virtualIntersections = new Dictionary<LatLon, Intersection>();
			interCache = new LinkedList<Intersection>();
			nativeNetworkAvailable = false;
			NativeRouting = routing;
		}

		/// <summary>
		/// A hit is moved to the front so the least recently used entry is evicted first; the scan
		/// covers at most five entries.
		/// </summary>
		Intersection CheckCache(LatLon location)
		{
			LinkedListNode<Intersection> node = interCache.First;

			while (node != null)
			{
				if (node.Value.LocationWithOverlay == location)
				{
					interCache.Remove(node);
					interCache.AddFirst(node);
					return node.Value;
				}

				node = node.Next;
			}

			return null;
		}

		/// <summary>
		/// Null is ignored; duplicates are not checked, and the oldest entry is dropped past five.
		/// </summary>
		void AddToCache(Intersection inter)
		{
			if (inter == null)
			{
				return;
			}

			interCache.AddFirst(inter);

			if (interCache.Count > cacheSize)
			{
				interCache.RemoveLast();
			}
		}

		/// <summary>
		/// Lookup order is the cache, then virtual intersections, then a known node rebuilt from
		/// its pointer, and only then new native data.
		/// </summary>
		internal Intersection AddIntersection(IRouting nativeRouting, IntersectionUnmanaged iu)
		{
			Intersection newInter = CheckCache(iu.location);

			if (newInter != null)
			{
				return newInter;
			}

			if (virtualIntersections.ContainsKey(iu.location))
			{
				newInter = virtualIntersections[iu.location];
				AddToCache(newInter);
				return newInter;
			}

			NetworkNode equivalentNode = GetNode(iu.location);

			if (equivalentNode != null)
			{
				if (iu.type != IntersectionClass.Intersection)
				{
					virtualIntersections.TryGetValue(iu.location, out newInter);
				}
				else
				{
					if (newInter == null)
					{
						newInter = BuildInter(iu.location, equivalentNode.InterPtr);
					}
				}
			}
			else
			{
				// An unknown location is built from native data and registered as a new node, with
				// no outgoing links yet.
				newInter = Intersection.ConstructFromUnmanaged(nativeRouting, iu);

				if (newInter is VirtualIntersection)
				{
					virtualIntersections.Add(iu.location, newInter);
				}

				equivalentNode = new NetworkNode();
				equivalentNode.InterPtr = newInter.Ptr;
				network.Add(iu.location, equivalentNode);
			}

			AddToCache(newInter);
			return newInter;
		}

		/// <summary>
		/// The stored pointer is used only while the native network is flagged available.
		/// </summary>
		Intersection BuildInter(LatLon location, IntPtr nativePtr)
		{
			IntersectionUnmanaged iu;
			iu = new IntersectionUnmanaged();
			iu.isRealIntersection = 1;
			iu.location = location;
			iu.type = IntersectionClass.Intersection;
			if (nativeNetworkAvailable)
				iu.native = nativePtr;
			var newInter = Intersection.ConstructFromUnmanaged(NativeRouting, iu);
			var links = GetExistingOutgoingLinks(location);
			// Links count as initialised when the node already has at least one outgoing link.
			newInter.LinksInited = links != null && links.Length > 0;
			return newInter;
		}

		/// <summary>
		/// Dictionary.Add throws if the location is already registered.
		/// </summary>
		internal void IncludeIntersection(Intersection inter)
		{
			NetworkNode equivalentNode = new NetworkNode();
			equivalentNode.InterPtr = inter.Ptr;
			network.Add(inter.LocationWithOverlay, equivalentNode);

			if (inter is VirtualIntersection)
			{
				virtualIntersections.Add(inter.LocationWithOverlay, inter);
			}

			AddToCache(inter);
		}

		/// <summary>
		/// Sets the link's network and end points first, then creates the start node if it is
		/// missing.
		/// </summary>
		internal void AddLink(Intersection.Link link, LatLon from, LatLon to)
		{
			link.RoutingNetwork = this;
			link.Start = from;
			link.End = to;

			NetworkNode node = GetNode(from);

			if (node == null)
			{
				node = new NetworkNode();
				network.Add(from, node);
			}

			if (node.OutgoingLinks == null)
			{
				node.OutgoingLinks = new Intersection.Link[0];
			}

			// An equal link is not added twice; otherwise the array grows by one copy, keeping
			// order.
			if (!node.OutgoingLinksList.Contains(link))
			{
				var oldArray = node.OutgoingLinks;
				node.OutgoingLinks = new Intersection.Link[oldArray.Length + 1];

				for (var i = 0; i < oldArray.Length; i++)
				{
					node.OutgoingLinks[i] = oldArray[i];
				}

				node.OutgoingLinks[oldArray.Length] = link;
			}

		}

		/// <summary>
		/// An emptied network counts as native-backed again, so later rebuilt intersections keep
		/// their pointers.
		/// </summary>
		internal void Clear()
		{
			network.Clear();
			virtualIntersections.Clear();
			nativeNetworkAvailable = true;
			interCache.Clear();
		}

		/// <summary>
		/// Returns null for an unknown location and an empty array for a node without links.
		/// </summary>
		internal Intersection.Link[] GetExistingOutgoingLinks(LatLon location)
		{
			NetworkNode node = GetNode(location);

			if (node == null)
			{
				return null;
			}

			if (node.OutgoingLinks == null)
			{
				return new Intersection.Link[0];
			}

			return node.OutgoingLinks;
		}

		/// <summary>
		/// Found intersections are cached; a miss passes null, which AddToCache ignores.
		/// </summary>
		internal Intersection GetExistingVirtualIntersection(LatLon location)
		{
			Intersection inter = CheckCache(location);
			if (inter != null)
				return inter;

			virtualIntersections.TryGetValue(location, out inter);

			AddToCache(inter);

			return inter;
		}

		/// <summary>
		/// The node stays, so later reads give an empty array rather than null.
		/// </summary>
		internal void ClearOutgoingLinksFrom(LatLon location)
		{
			NetworkNode node = GetNode(location);

			if (node != null)
			{
				node.OutgoingLinks = null;
			}
		}

		internal Intersection GetExistingIntersection(LatLon location)
		{
			Intersection inter = CheckCache(location);

			if (inter != null)
			{
				return inter;
			}

			NetworkNode node = GetNode(location);

			if (node != null)
			{
				virtualIntersections.TryGetValue(location, out inter);

				inter = inter ?? BuildInter(location, node.InterPtr);

				AddToCache(inter);
				return inter;
			}

			return null;
		}


		internal Intersection.Link GetExistingLink(LatLon linkStart, LatLon linkEnd)
		{
			Intersection.Link linkToReturn = null;

			var links = GetExistingOutgoingLinks(linkStart);

			if (links != null)
			{
				foreach (var l in links)
				{
					if (l.End == linkEnd)
					{
						linkToReturn = l;
						break;
					}
				}
			}

			return linkToReturn;
		}

		/// <summary>
		/// Removes the location from both maps and from the cache.
		/// </summary>
		internal void ClearIntersectionAt(LatLon loc)
		{
			network.Remove(loc);

			virtualIntersections.Remove(loc);

			LinkedListNode<Intersection> node = interCache.First;

			while (node != null)
			{
				if (node.Value.LocationWithOverlay == loc)
				{
					interCache.Remove(node);

					// Setting node to null ends the scan after the first matching cache entry.
					node = null;
				}
				else
				{
					node = node.Next;
				}
			}
		}

		internal void MarkInvalidPtrs()
		{
			nativeNetworkAvailable = false;
		}

		/// <summary>
		/// Number of nodes in the network, returned as a double.
		/// </summary>
		internal double Count()
		{
			return network.Count;
		}

		internal System.Collections.Generic.ICollection<Intersection> GetVirtualIntersections()
		{
			return virtualIntersections.Values;
		}

		/// <summary>
		/// Builds a copy one entry shorter without the link; nothing happens if the start node or
		/// the link is absent.
		/// </summary>
		internal void RemoveLink(Intersection.Link linkToRemove)
		{
			var node = GetNode(linkToRemove.Start);

			if (node == null || !ArrayUtils.Contains(node.OutgoingLinks, linkToRemove)) return;
			var fullArray = node.OutgoingLinks;
			node.OutgoingLinks = new Intersection.Link[node.OutgoingLinks.Length - 1];
			var index = 0;

			foreach (var link in fullArray)
			{
				if (link != linkToRemove)
				{
					node.OutgoingLinks[index++] = link;
				}
			}
		}
	}
}
