using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Represents one direction from one intersection to another.
	/// </summary>
	[JSONSerializable]
	public class DirectionLink
	{
		/// <summary>
		/// Both chain neighbours are held only weakly, so a link stays reachable from its
		/// neighbours only while something else keeps it alive.
		/// </summary>
		private WeakReference _weakM_PrevRef;
		private WeakReference _weakM_NextRef;

		[Serialize]
		internal LatLon[] points;

		/// <summary>
		/// The network is held weakly. Once it is collected, SourceLink becomes null, HasSourceLink
		/// becomes false, and LinkId, distance, LinkNo and Flags fall back to 0 or null.
		/// </summary>
		private WeakReference RoutingNetworkRef;

		[Serialize]
		protected uint m_time;

		#region Constructors

		internal DirectionLink()
		{
			DetailedStreetName = StreetNameDetails.EmptyNameDetails;
		}

		internal DirectionLink(AddressEx addr, IntersectionAppearance interApp, IntersectionAppearance interApp1) : this()
		{
			m_From = interApp;
			m_To = interApp1;
			// The step's time comes from the cost stored on the destination appearance, not from
			// the start appearance.
			m_time = interApp1.Cost.Time;

			if (addr != null)
			{
				if (addr.Names != null && addr.Names.Length != 0)
				{
					if (addr.m_addr != null)
					{
						DetailedStreetName = new StreetNameDetails(addr);
					}
					else
					{
						DetailedStreetName = new StreetNameDetails.SingleStreetNameDetails(addr.Names[0].Name);
					}
				}

				Region = addr.Region;
			}
			else
			{
				// With no address, DetailedStreetName stays EmptyNameDetails from the
				// parameterless constructor.
				Region = string.Empty;
			}
		}

		internal DirectionLink(LatLon[] pnts, AddressEx addr, IntersectionAppearance interApp, IntersectionAppearance interApp1, Intersection.Link link) : this()
		{
			// Seeding with the start location lets AddPoints orient pnts so that the shape runs
			// away from the start intersection.
			points = new[] { interApp.Location };
			AddPoints(pnts);
			m_From = interApp;
			m_To = interApp1;
			m_time = interApp1.Cost.Time;

			SourceLink = link;

			var pathFrom = interApp as StopIntersectionAppearance;
			var pathTo = interApp1 as StopIntersectionAppearance;
			var interApFromRouteToNotOffstreet = interApp.RouteTo != null && !interApp.RouteTo.IsOffStreet;
			var interApToRouteFromNotOffstreet = true;
			OverlayIntersection overlayInter = interApp1.Inter as OverlayIntersection;
			if (pathFrom != null && overlayInter != null)
			{
				interApToRouteFromNotOffstreet = !overlayInter.LinkTo(overlayInter.GetNextInter()).IsOffStreet;
			}

			// A link flagged off-street still counts as on-street when a stop sits at either end
			// and the route beyond the other end is on-street. Off-street steps keep an empty
			// street name.
			bool IsOffStreet = link.IsOffStreet && !(pathFrom != null && interApToRouteFromNotOffstreet) && !(pathTo != null && interApFromRouteToNotOffstreet);
			this.justOffStreetAP = IsOffStreet && ((pathFrom != null || (interApp.RouteTo != null && !interApp.RouteTo.IsOffStreet)) && (interApp1 is OverlayIntersectionAppearance || interApp is OverlayIntersectionAppearance));


			// Unlike the other constructor, addr is dereferenced here without a null check, so
			// callers must pass an address.
			if (addr.Names != null && addr.Names.Length != 0 && !IsOffStreet)
			{
				//m_AddressEx cannot be used only if need to return structured address
				if (addr.m_addr != null)
				{
					DetailedStreetName = new StreetNameDetails(addr);
				}
				else
				{
					DetailedStreetName = new StreetNameDetails.SingleStreetNameDetails(addr.Names[0].Name);
				}
			}

			Region = addr.Region;
			// The "Ramp" fallback applies only when the address gave no name, so a real street
			// name always wins.
			if (link.Flags.RAMP && Name.Length == 0)
			{
				DetailedStreetName = new StreetNameDetails.SingleStreetNameDetails("Ramp");
			}
		}

		#endregion

		#region AddPoints

		protected void AddPoints(LatLon[] pts)
		{
			// An empty append leaves the points unchanged. An empty current array adopts pts
			// itself, without copying or orienting it.
			if (pts.Length == 0)
				return;

			if(points.Length == 0)
			{
				points = pts;
				return;
			}

			LatLon lastPoint = points[points.Length - 1];

			double dist0 = lastPoint.DistanceTo(pts[0], DistanceUnit.METERS);
			double dist1 = lastPoint.DistanceTo(pts[pts.Length - 1], DistanceUnit.METERS);

			// ensure that the points getting appended starts at the same
			// point as the previous points end.
			if(!(dist0 < dist1) &&
				!lastPoint.Equals(pts[0]))
			{
				Array.Reverse(pts);
			}

			int skipPts = 0;

			// remove any duplication at the join
			if(pts[0].Equals(lastPoint))
				skipPts++;

			// resize and copy in the new points.

			LatLon[] newPoints = new LatLon[points.Length + pts.Length - skipPts];

			points.CopyTo(newPoints, 0);
			Array.Copy(pts, skipPts, newPoints, points.Length, pts.Length - skipPts);

			points = newPoints;
		}

		#endregion

		/// <internalRemarks>
		/// This method is called internally to add a link to the chain.
		/// </internalRemarks>
		internal virtual DirectionLink AddLink(DirectionLink newLink)
		{
			m_Next = newLink;

			return m_Next;
		}

		/// <internalRemarks>
		/// This method is called internally to add a link to the chain.
		/// </internalRemarks>
		internal virtual DirectionLink AddLink(LatLon[] points, AddressEx addr, IntersectionAppearance interApp, IntersectionAppearance interApp1, Intersection.Link link)
		{
			DirectionLink newLink = new DirectionLink(points, addr, interApp, interApp1, link);
			newLink.m_Prev = this;
			m_Next = newLink;

			return newLink;
		}

		internal Network RoutingNetwork
		{
			get
			{
				if (RoutingNetworkRef == null || !RoutingNetworkRef.IsAlive)
				{
					return null;
				}

				return RoutingNetworkRef.Target as Network;
			}
			set
			{
				RoutingNetworkRef = new WeakReference(value);
			}
		}

		internal bool HasSourceLink
		{
			get
			{
				return RoutingNetwork != null;
			}
		}

		[Serialize]
		internal Intersection.Link SourceLink
		{
			get
			{
				// The link is never stored. It is looked up again by its start and end coordinates
				// on every read.
				if (RoutingNetwork != null)
				{
					return RoutingNetwork.GetExistingLink(LinkStart, LinkEnd);
				}
				else
				{
					return null;
				}
			}

			set
			{
				if (value == null)
				{
					LinkStart = LatLon.Empty;
					LinkEnd = LatLon.Empty;
					RoutingNetwork = null;
				}
				else
				{
					LinkStart = value.Start;
					LinkEnd = value.End;
					RoutingNetwork = value.RoutingNetwork;

					// The link is registered with the network when missing, so later reads through
					// the getter can find it.
					if (RoutingNetwork.GetExistingLink(LinkStart, LinkEnd) == null)
					{
						RoutingNetwork.AddLink(value, LinkStart, LinkEnd);
					}
				}

			}
		}

		#region Country

		/// <summary>
		/// The country this link exists in.
		/// </summary>
		public Country Country
		{
			get { return QueryCountry(); }
		}

		/// <summary>
		/// A country is reported only when the street's repository holds exactly one country.
		/// Several countries, or no repository, give Unknown.
		/// </summary>
		internal Country QueryCountry()
		{
			try
			{
				if (Street == FeatureInfo.Empty)
					return Country.Unknown;

				SimpleRepository repository = SimpleRepository.FindRepository(Street.file);
				Country[] cs = repository.Countries;
				if (cs.Length == 1)
					return cs[0];
			} 
			catch (NoSuchRepositoryException)
			{
				// Any problems return unknown.
			}
			return Country.Unknown;
		}

		#endregion

		#region Region

		[Serialize(OnlyIf = GeoStreamMode.Navigation, StartAtVersion = "4.5.0.0", StopAtVersion = "4.21.0.0")]
		[OptionalMember]
		[Obsolete("Find Name Information on DetailedStreetName")]
		// Use DetailedName
		internal AddressEx m_Address
		{
			get
			{
				// The address is resolved once and cached. If there is neither a name location nor
				// a non-empty point, it stays null and is tried again on the next read.
				if (_addrExCache == null)
				{
					if (DetailedStreetName != null && DetailedStreetName.Location != LatLon.Empty)
					{
						var args = new ReverseGeoCodeArgs(DetailedStreetName.Location);
						_addrExCache = GBMarshalHelper.ReverseGeoCodeFull(args, GBMarshalHelper.ZLevelInfo.AddZLevel).gcAddress;
					}
					else if (Points.Length != 0)
					{
						if(ArrayUtils.Any(Points, latlon => latlon != LatLon.Empty))
						{
							var args = new ReverseGeoCodeArgs(ArrayUtils.Find(Points, latlon => latlon != LatLon.Empty));
							_addrExCache = GBMarshalHelper.ReverseGeoCodeFull(args, GBMarshalHelper.ZLevelInfo.AddZLevel).gcAddress;
							// An address found from a shape point is not tied to a house number,
							// so its number is cleared to -1.
							_addrExCache.Number = -1;
						}
					}
				}

				return _addrExCache;
			}
			set
			{
				_addrExCache = value;
			}
		}

		#endregion
		
		#region Properties

		public string Name
        {
			get { return DetailedStreetName.ConcatenatedName; }
        }

		[Serialize(StopAtVersion = "4.21.0.0")]
		[Obsolete("Use Name")]
		internal string name
		{
			get { return DetailedStreetName.ConcatenatedName; }
			set 
			{
				// A name set this way only fills an empty name and never overwrites
				// DetailedStreetName.
				if (DetailedStreetName == StreetNameDetails.EmptyNameDetails)
				{
					DetailedStreetName = new StreetNameDetails.SingleStreetNameDetails(value);
				}
			}
		}

		[Serialize(StartAtVersion = "4.21.0.0")]
		[OptionalMember]
		public StreetNameDetails DetailedStreetName { get; set; }

		internal string Region { get; set; }

		internal bool HasZeroLength
		{
			get
			{
				// Exactly two points that coincide when altitude is ignored.
				return points.Length == 2 && points[0].EqualsNoZ(points[1]);
			}
		}

		/// <summary>
		/// Gets the next direction link, if any.
		/// </summary>
		public DirectionLink Next { get { return m_Next; } internal set { m_Next = value; } }
		/// <summary>
		/// Gets the previous direction link, if any.
		/// </summary>
		public DirectionLink Prev { get { return m_Prev; } internal set { m_Prev = value; } }

		/// <summary>
		/// Gets an array of points used to represent the direction link.
		/// </summary>
		public LatLon[] Points
		{
			get { return points; }
		}

		/// <summary>
		/// Gets the first point in the direction.
		/// </summary>
		public LatLon FirstPoint
		{
			get { return points[0]; }
		}

		/// <summary>
		/// Gets the last point in the direction.
		/// </summary>
		public LatLon LastPoint
		{
			get { return points[points.Length -1]; }
		}

		internal FeatureInfo Street
		{
			get { return HasSourceLink ? SourceLink.Street : FeatureInfo.Unknown; }
		}

		/// <summary>
		/// The Link ID of this <c>DirectionLink</c>.
		/// </summary>
		public ulong LinkId
		{
			get { return HasSourceLink ? SourceLink.LinkId : 0; }
		}

		internal uint distance
		{
			get { return HasSourceLink ? SourceLink.distance : 0; }
		}
			
		internal ushort LinkNo
		{
			get { return HasSourceLink ? SourceLink.LinkNo : (ushort)0; }
		}

		/// <summary>
		/// Query the Address in this link.
		/// </summary>
		public Address QueryAddress()
		{
			var country = QueryCountry();
			var street = GetStreetLink().Street;
			var fakeZipInfo = new GBMarshalHelper.FakeZipInfo();

			try
			{
				// Determines which zipcode to use.
				uint zip;
				// Equal zips need no choice. Otherwise the zip of the driving side is used:
				// right-hand traffic takes RightZip, all others take LeftZip.
				if (street.LeftZip == street.RightZip)
				{
					// Easy - use it.
					zip = street.LeftZip;
				}
				else
				{
					// Less easy - choose based on country.
					SimpleRepository repos = SimpleRepository.FindRepository(Street.file);
					DrivingSide drvSide = repos.GetDrivingSide(country);

					zip = (drvSide == DrivingSide.Right) ? street.RightZip : street.LeftZip;
				}

				// Retrieve information on the zipcode.
				fakeZipInfo = GBMarshalHelper.ReadFakeZipCached(Street.file, (int)zip);
			}
			catch (InternalGeoCoderException)
			{
				;
			}
			catch (NoSuchRepositoryException)
			{
				;
			}

			// Use the information read above to construct an Address object.
			var address = new Address
              {
                 City = fakeZipInfo.City,
                 Country = country,
                 PostalCode = fakeZipInfo.Postcode,
                 Regions = fakeZipInfo.Regions,
                 SubRegions = fakeZipInfo.Subregions
              };

			DetailedStreetName.PopulateNameInfos(address);

			var subStreetInfo = new SubStreetInfo
			{
				StreetNumber = DetailedStreetName.StreetNumberFull
				// Intentionally not setting subsequent numbers here because a link is since 4.21.0.0 associated with one number only and it can be set directly to Address.Number
			};
			// An unparsable street number (-1) is reported as 0.
			if (subStreetInfo.StreetNumberAsInt != -1)
			{
				address.Number = subStreetInfo.StreetNumberAsInt;
			}
			else
			{
				address.Number = 0;
			}				

			return address;
		}

		private AddressEx _addrExCache;

		/// <summary>
		/// Query the Address in this link.
		/// </summary>
		[Obsolete("Find Address Information using the DirectionLink.QueryAddress() Method")]
		public Address Address
		{
			get 
			{
				// Once m_Address has resolved or been assigned, its stored address is returned
				// instead of a fresh query.
				if (_addrExCache == null)
				{
					return QueryAddress();
				}
				else
				{
					return _addrExCache.m_addr;
				}
			}
		}

		/// <summary>
		/// Gets street route flags for this link.
		/// </summary>
		public RouteFlag Flags
		{
			get { return HasSourceLink ? SourceLink.Flags : null; }
		}

		/// <summary>
		/// Gets a value indicating whether the direction is off-street.
		/// </summary>
		public bool OffStreet
		{
			get
			{
				return HasSourceLink && SourceLink.IsOffStreet;
			}
		}


		/// <summary>
		/// Gets the seconds it takes to move from the start of
		/// this link to the start of the next link.
		/// </summary>
		public uint Time
		{
			get { return m_time; }
			set { m_time = value; }
		}
	
		/// <summary>
		/// Gets a <c>TimeSpan</c> specifying how long it takes to traverse the
		/// this point in a route.
		/// </summary>
		public TimeSpan ExpectedEndTime
		{
			// m_time counts hundredths of a second here; 12345 gives 123.45 s.
			get { return TimeSpan.FromSeconds(m_time / 100.0); }
		}

		/// <summary>
		/// This heading is always relative to <see cref="FirstPoint"/>. Angular, Degree between 0
		/// (reported North) and 359.99 (reported North) with zero degrees heading Due North and 
		/// 90 degrees Due East.
		/// </summary>
		internal double StartHeading
		{
			get
			{
				// With fewer than two points there is no segment, so 0 (North) is returned.
				if (points.Length < 2)
					return 0;
				
				return MathUtil.GetHeading(FirstPoint, points[1]);
			}
		}

		/// <summary>
		/// This heading unlike StartHeading, is relative to the next point which is 100m or more away.
		/// Angular, Degree between 0 (reported North) and 359.99 (reported North) with zero degrees 
		/// heading Due North and 90 degrees Due East.
		/// </summary>
		public double GeneralStartHeading
		{
			get
			{
				// Only shapes with more than two points are searched. If no point lies beyond 100
				// m, the straight first-to-last Heading is used.
				if (points.Length > 2)
				{
					for (int ii = 1; ii < points.Length; ii++)
					{
						if (FirstPoint.QuickDistanceTo(points[ii], DistanceUnit.METERS) > 100)
							return MathUtil.GetHeading(FirstPoint, points[ii]);
					}
				}
				
				return Heading;
			}
		}

		/// <summary>
		/// This heading is always calculated with respect to the last to points of this directionlink. Angular, Degree 
		/// between 0 (reported North) and 359.99 (reported North) with zero degrees heading Due North 
		/// and 90 degrees Due East.
		/// </summary>
		public double EndHeading
		{
			get
			{
				if (points.Length < 2)
					return 0;

				return MathUtil.GetHeading(points[points.Length - 2], LastPoint);
			}
		}

		/// <summary>
		/// This heading unlike EndHeading is relative to the previous point that is 100m or more away. 
		/// Angular, Degree between 0 (reported North) and 359.99 (reported North) with zero degrees 
		/// heading Due North and 90 degrees Due East.
		/// </summary>
		public double GeneralEndHeading
		{
			get
			{
				if (points.Length > 2)
				{
					for (int ii = points.Length - 2; ii >= 0; ii--)
					{
						if (points[ii].QuickDistanceTo(LastPoint, DistanceUnit.METERS) > 100)
							return MathUtil.GetHeading(points[ii], LastPoint);
					}
				}

				return Heading;
			}
		}

		/// <summary>
		/// This heading is always relative to the first and last point of <see cref="points"/> array. Returns degree angle between 0 (reported North)
		/// and 359.99 (reported North) with zero degrees heading Due North and 
		/// 90 degrees Due East.
		/// </summary>
		public double Heading
		{
			get
			{
				return MathUtil.GetHeading(FirstPoint, LastPoint);
			}
		}

		/// <summary>
		/// The ninth "North" entry catches headings from 337.5 up to 360, which map to index 8.
		/// </summary>
		static string[] CompassHeadings =
				new[] { "North", "North East", "East", "South East", "South", "South West", "West", "North West", "North" };

		/// <summary>
		/// Gets the Intended heading as compass heading direction. Eight way, 45 degree divisions rounding.
		/// </summary>
		public string CompassHeading
		{
			get 
			{
				// Adding 22.5 before the integer division rounds to the nearest 45-degree sector.
				// 30 gives 52, index 1, "North East"; 350 gives 372, index 8, "North".
				int heading = (int)(Heading + 22.5);

				return CompassHeadings[heading / 45];
			}
		}


		#endregion

		// 
		// We store a WeakReference to the next Direction link. 
		// If it is no longer alive, null is returned.
		// 
		private DirectionLink m_Next
		{
			get 
			{
				if(_weakM_NextRef != null && _weakM_NextRef.IsAlive)
				{
					return (DirectionLink) _weakM_NextRef.Target;
				}
				else
				{
					return null;
				}
			}
			set
			{
				_weakM_NextRef = new WeakReference( value );
			}
		}

		// 
		// We store a WeakReference to the previous Direction link. 
		// If it is no longer alive, null is returned.
		// 
		private DirectionLink m_Prev
		{
			get 
			{
				if(_weakM_PrevRef != null && _weakM_PrevRef.IsAlive)
				{
					return (DirectionLink) _weakM_PrevRef.Target;
				}
				else
				{
					return null;
				}
			}
			set
			{
				_weakM_PrevRef = new WeakReference( value );
			}
		}

		internal double Distance(DistanceUnit unit)
		{
			// distance is in units of two metres; 150 gives 300 m before conversion.
			return MathUtil.ConvertUnits(distance * 2.0, DistanceUnit.METERS, unit);
		}

		/// <summary>
		/// This measures along the shape points, whereas Distance uses the stored length of the
		/// source link.
		/// </summary>
		internal double CalculateDistance(DistanceUnit unit)
		{
			DistanceMeter meter = new DistanceMeter();
			meter.AddPoints(this.Points);
			return meter.Distance(unit);
		}

		internal virtual string GetShortLineForm(string cultureName)
		{
			// Formats the street name, number, city, regions and postcode from QueryAddress into
			// one short line.
			return AddressFormatter.Default.GetShortLineForm(GetStructuredAddressData(), cultureName);
		}

		internal StructuredAddressData GetStructuredAddressData()
		{
			var address = QueryAddress();
			var data = new StructuredAddressData();
			data.Building = string.Empty;
			data.Units = new AddressUnit[0];
			data.StreetNumber = DetailedStreetName.StreetNumberFull ?? string.Empty;
			data.MinStreetNumber = string.Empty;
			data.MaxStreetNumber = string.Empty;
			data.StreetNames = DetailedStreetName != null ? DetailedStreetName.NamesArrayWithDirection : new string[]{};
			data.Subregions = address.SubRegions;
			data.City = address.City;
			data.Regions = address.Regions;
			data.PostCode = address.PostalCode;
			data.Country = address.Country;
			data.Location = DetailedStreetName != null ? DetailedStreetName.Location : LatLon.Empty;
			return data;
		}

		public bool JustOffStreetAP
		{
			get { return justOffStreetAP; }
		}

		private bool justOffStreetAP;

		internal const double MaxAdjacentLinksDistanceMeter = 0.5;

		private LatLon LinkStart = LatLon.Empty;
		private LatLon LinkEnd = LatLon.Empty;
		internal IntersectionAppearance m_From;
		internal IntersectionAppearance m_To;

		/// <summary>
		/// This is a cachable StreetLink of the link (either SourceLink or some of its parts from GetStreetLink())
		/// </summary>
		internal StreetLink StreetLink;

		/// <summary>
		/// Returns a <see cref="StreetLink"/> whose length corresponds to the whole underlying source link.
		/// </summary>
		public StreetLink GetStreetLink()
		{
			// The first successful call fixes the cached StreetLink. Later changes to SourceLink
			// do not refresh it.
			if (StreetLink != null)
			{
				return this.StreetLink;
			}

			if (HasSourceLink && SourceLink.Street != FeatureInfo.Empty)
			{
				this.StreetLink = LocalStreetLink.GetStreetLink(SourceLink);
			}
			else
			{
				// No source link. Get the best Streetlink we can.
				this.StreetLink = GeoCoder.ReverseGeoCodeFull(LastPoint).StreetLink;
			}

			return this.StreetLink;
		}
	}
}
