using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Traffic;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// A node of the routing network the native router built: where it is and the links leaving
	/// it. The network (Network) keeps the managed objects by location.
	/// </summary>
	[Unobfuscated]
	public class Intersection
	{
		/// <summary>A link of the routing network, from one intersection to another.</summary>
		public class Link
		{
			/// <summary>The link id of the links that join a stop to the street (access paths).</summary>
			public const ulong OffStreetLinkId = 1;

			/// <summary>The street feature the link belongs to.</summary>
			public FeatureInfo Street;
			/// <summary>The link's number within its street.</summary>
			public ushort LinkNo;
			/// <summary>The link's length in units of two metres.</summary>
			public uint distance;
			public RouteFlag flags = new RouteFlag();
			public ulong LinkId;
			/// <summary>The time zone number of the link (TimeZone.GetTimeZone).</summary>
			public int TimeZone;
			public TrafficDirectionType TrafficDirection;
			/// <summary>The intersection the link leads to (the one the network holds at its end).</summary>
			public Intersection Other
			{
				get { return RoutingNetwork == null ? null : RoutingNetwork.GetExistingIntersection(End); }
			}

			/// <summary>Where the link starts and ends (Network.AddLink sets them).</summary>
			public LatLon Start;
			public LatLon End;
			internal Network RoutingNetwork;

			public RouteFlag Flags
			{
				get { return flags; }
			}

			public bool IsOffStreet
			{
				get { return LinkId == OffStreetLinkId; }
			}

			/// <summary>True when both links are the same link of the same street.</summary>
			public bool SameStreetLinkAs(Link other)
			{
				return other != null && other.Street == Street && other.LinkNo == LinkNo;
			}
		}

		internal IRouting routing;
		/// <summary>The native intersection; valid while the native network is loaded.</summary>
		internal IntPtr Ptr;
		internal bool LinksInited;
		public bool isRealIntersection;
		LatLon _location;

		internal Intersection()
		{
		}

		/// <summary>Where the intersection is, with its Z level and overlay.</summary>
		public LatLon Location
		{
			get { return _location; }
			set { _location = value; }
		}

		/// <summary>The location the network keys the intersection by.</summary>
		public LatLon LocationWithOverlay
		{
			get { return _location; }
		}

		internal Network RoutingNetwork
		{
			get { return routing == null ? null : routing.RoutingNetwork; }
		}

		/// <summary>True when the intersection is a stop of the route.</summary>
		public virtual bool IsEndPoint
		{
			get { return false; }
		}

		/// <summary>The address directions name the intersection by; null for a plain intersection.</summary>
		public virtual Address DirectionsGenerationAddress
		{
			get { return null; }
		}

		/// <summary>The links leaving the intersection.</summary>
		public Link[] Links
		{
			get
			{
				if (!LinksInited)
					InitLinks();
				var network = RoutingNetwork;
				var links = network == null ? null : network.GetExistingOutgoingLinks(LocationWithOverlay);
				return links ?? new Link[0];
			}
		}

		/// <summary>How many links leave the intersection.</summary>
		public int NumLinks
		{
			get { return Links.Length; }
		}

		/// <summary>Forgets the links read for the intersection, so that they are read again.</summary>
		internal void ResetLinks()
		{
			var network = RoutingNetwork;
			if (network != null)
				network.ClearOutgoingLinksFrom(LocationWithOverlay);
			LinksInited = false;
		}

		/// <summary>The link from this intersection to another; null when there is none.</summary>
		public virtual Link LinkTo(Intersection other)
		{
			if (other == null)
				return null;
			foreach (var link in Links)
			{
				if (link.End == other.LocationWithOverlay)
					return link;
			}
			return null;
		}

		/// <summary>The link from this intersection that ends at the location; null when there is none.</summary>
		public Link LinkTo(LatLon end)
		{
			foreach (var link in Links)
			{
				if (link.End == end)
					return link;
			}
			return null;
		}

		public bool HasLinkTo(Intersection other)
		{
			return LinkTo(other) != null;
		}

		/// <summary>Reads the links leaving the intersection from the native network into the managed one.</summary>
		internal void InitLinks()
		{
			LinksInited = true;
			var network = RoutingNetwork;
			if (routing == null || Ptr == IntPtr.Zero || network == null || !network.nativeNetworkAvailable)
				return;
			// The native links are a chain: the newest first, each naming the one before it.
			for (var native = routing.GetIntersectionLinks(Ptr); native != IntPtr.Zero;)
			{
				uint distance = 0, isMask = 0;
				ulong linkId = 0;
				ushort linkNo = 0;
				var flags = IntPtr.Zero;
				var other = IntPtr.Zero;
				var prev = IntPtr.Zero;
				var street = new FeatureInfo();
				RoutingInterop.LinkGetUniDetails(routing.RoutingPtr, native, ref distance, ref linkId, ref flags,
					ref linkNo, ref street, ref other, ref prev, ref isMask);
				var end = routing.GetIntersection(other);
				if (end != null && network.GetExistingLink(LocationWithOverlay, end.LocationWithOverlay) == null)
				{
					var link = new Link
					{
						Street = street,
						LinkNo = linkNo,
						distance = distance,
						LinkId = linkId,
						flags = flags == IntPtr.Zero
							? new RouteFlag()
							: NativeRouting.GetRouteFlag(street, (int)link_flags.PtrToStructure(flags).bflags)
					};
					network.AddLink(link, LocationWithOverlay, end.LocationWithOverlay);
				}
				native = prev;
			}
		}

		/// <summary>True when no link leaves the intersection but the one that reached it.</summary>
		internal bool IsDeadend()
		{
			return RoutingInterop.RoutingIntersectionIsDeadend(Ptr) != 0;
		}

		/// <summary>The managed intersection for what the native router reported, of the class it names.</summary>
		internal static Intersection ConstructFromUnmanaged(IRouting routing, IntersectionUnmanaged iu)
		{
			Intersection result;
			switch (iu.type)
			{
				case IntersectionClass.VirtualIntersection:
					result = new VirtualIntersection();
					break;
				case IntersectionClass.StopIntersection:
					result = new StopIntersection();
					break;
				case IntersectionClass.OverlayIntersection:
					result = new OverlayIntersection();
					break;
				default:
					result = new Intersection();
					break;
			}
			result.routing = routing;
			result.Ptr = iu.native;
			result.Location = iu.location;
			result.isRealIntersection = iu.isRealIntersection != 0;

			var stop = result as StopIntersection;
			if (stop != null && iu.isEndPoint != 0 && routing != null && routing.FullStops != null)
			{
				// A stop intersection stands where its route stop is.
				foreach (var fullStop in routing.FullStops)
				{
					if (fullStop != null && fullStop.theStop.Location == iu.location)
					{
						stop.EndPoint = fullStop.theStop;
						break;
					}
				}
			}

			var virtualIntersection = result as VirtualIntersection;
			if (virtualIntersection != null && routing != null)
			{
				// A virtual intersection lies on a link; the router tells which, and the address there.
				var gba = new GBMarshalHelper.gb_address();
				var gei = new GBMarshalHelper.geocode_extra_info();
				routing.RoutingGetIntersectionInfo(iu.location, ref gba, ref gei);
				virtualIntersection.SetInfo(gba, gei);
			}
			return result;
		}
	}
}
