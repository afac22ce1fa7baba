/*
 * Holds one street from the geographic data: its points, flags, zip codes, up to eight names and
 * the links it is made of, all built from a native street record or left empty for
 * deserialization. The names stay as raw native records until Names or Nameids is first read, and
 * links and point addresses are fetched on first use, either from the remote stream repository or
 * from local data. Name parts such as prefix, type and base name are cut from the UTF-8 bytes of a
 * whole name. The cross-street methods query nearby streets and match shared points, roundabouts,
 * connector links and ramps, collecting at most one cross street per joined name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Zennetia.GeoBase.IO;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase
{
	[JSONSerializable]
	public class Street : IMapFeature
	{
		#region Constructors

		/// <summary>
		/// Leaves the pending name details null, so the Names and Nameids setters are the only
		/// source of names for instances built this way.
		/// </summary>
		internal Street() { }

		/// <summary>
		/// Copies all eight native name slots without decoding them; LoadNames turns them into
		/// strings on first access. Points are rebuilt from delta form starting at 0,0, with bit
		/// 0x08 of flags2 passed as the last argument.
		/// </summary>
		internal Street(GBMarshalHelper.gb_street street)
		{
			_streetNameDetailsForLazyLoading = new StreetName[]
			{
				new StreetName{Name = street.names0, NameId = street.nameid0, NameInfo = street.Names0_info},
				new StreetName{Name = street.names1, NameId = street.nameid1, NameInfo = street.Names1_info},
				new StreetName{Name = street.names2, NameId = street.nameid2, NameInfo = street.Names2_info},
				new StreetName{Name = street.names3, NameId = street.nameid3, NameInfo = street.Names3_info},
				new StreetName{Name = street.names4, NameId = street.nameid4, NameInfo = street.Names4_info},
				new StreetName{Name = street.names5, NameId = street.nameid5, NameInfo = street.Names5_info},
				new StreetName{Name = street.names6, NameId = street.nameid6, NameInfo = street.Names6_info},
				new StreetName{Name = street.names7, NameId = street.nameid7, NameInfo = street.Names7_info},
			};
			Flags = street.flags;
			Points = GBMarshalHelper.DeDeltaPoints(ref street.points, street.num_points, 0, 0, (street.flags2 & 8) != 0);
			FeatureInfo = street.offset;
			_numLinks = street.num_links;
			LeftZip = street.leftzip;
			RightZip = street.rightzip;
		}

		object _lock = new object();

		/// <summary>
		/// Runs under _lock so that two threads cannot both decode the pending details. Clearing
		/// the pending array at the end makes each later call return at once.
		/// </summary>
		private void LoadNames()
		{
			lock (_lock)
			{
				if (_streetNameDetailsForLazyLoading == null)
					return;

				var names = new List<string>();
				var nameIds = new List<uint>();
				var nameStructs = new List<GBMarshalHelper.gb_name_info>();
				LoadNameInformation(_streetNameDetailsForLazyLoading, names, nameIds, nameStructs);
				Names = names.ToArray();
				Nameids = nameIds.ToArray();
				_streetNameDetailsForLazyLoading = null;
			}
		}

		/// <summary>
		/// Stops at the first slot whose native string is null, so a street with names in slots 0
		/// and 1 and a null slot 2 yields two names. Later slots are ignored even if they are
		/// filled. The three lists stay index-aligned.
		/// </summary>
		private void LoadNameInformation(StreetName[] streetDetails, List<string> names, List<uint> nameIds, List<GBMarshalHelper.gb_name_info> nameInfo)
		{
			foreach (var detail in streetDetails)
			{
				var streetName = detail.Name;
				if (streetName.stringId == IntPtr.Zero)
				{
					return;
				}
				nameInfo.Add(detail.NameInfo);
				nameIds.Add(detail.NameId);
				names.Add(streetName.GBStringToString());
			}
		}

		#endregion


		#region IFeature Members

		public string[] Name
		{
			get { return Names; }
		}

		/// <summary>
		/// Matches only exact, whole names. An unnamed street also matches the empty string.
		/// </summary>
		internal bool IsNamed(string streetName)
		{
			return Name.Contains(streetName) || (Name.Length == 0 && streetName == string.Empty);
		}

		[Unobfuscated]
		internal StreetAddressMatch GetNameInfo(int nameIndex, NormalizeStreetName normalize = NormalizeStreetName.Yes)
		{
			var mnoStructure = this.NameInfo[nameIndex].mno;
			if (this.NameInfo[nameIndex].hasNameInfo == 0)
			{
				mnoStructure = new MoreNameInformation();
			}

			Function<string, string> normalizeFunc = x => StringUtil.Normalize(x);
			Function<string, string> noNormalizeFunc = x => x;
			return ExtractNameInfo(this.Name[nameIndex], this.NameInfo[nameIndex].baseLen, this.NameInfo[nameIndex].baseLoc, mnoStructure, normalize == NormalizeStreetName.Yes ? normalizeFunc : noNormalizeFunc);
		}

		internal static StreetAddressMatch ExtractNameInfo(string whole_name, int basenameLen, int basenameLoc, MoreNameInformation mno)
		{
			return ExtractNameInfo(whole_name, basenameLen, basenameLoc, mno, StringUtil.Normalize);
		}

		/// <summary>
		/// Positions and lengths are byte offsets into the UTF-8 encoding, not character offsets.
		/// For "N Main St" with prefix 0/1, base 2/4 and after-type 7/2, the parts are "N", "Main"
		/// and "St", each passed through normalize. A zero length gives an empty part. Postcode,
		/// region, city and subregion are always left empty.
		/// </summary>
		internal static StreetAddressMatch ExtractNameInfo(string whole_name, int basenameLen, int basenameLoc, MoreNameInformation mno, Function<string, string> normalize)
		{
			StreetAddressMatch streetName;
			var nameInBytes = Encoding.UTF8.GetBytes(whole_name);
			streetName = new StreetAddressMatch();
			if (mno.prefix.len != 0)
			{
				streetName.prefix = normalize(Encoding.UTF8.GetString(nameInBytes.Substring(mno.prefix.pos, mno.prefix.len)));
			}
			else
			{
				streetName.prefix = string.Empty;
			}
			if (mno.typBef.len != 0)
			{
				streetName.bf_type = normalize(Encoding.UTF8.GetString(nameInBytes.Substring(mno.typBef.pos, mno.typBef.len)));
			}
			else
			{
				streetName.bf_type = string.Empty;
			}
			if (basenameLen != 0)
			{
				streetName.name = normalize(Encoding.UTF8.GetString(nameInBytes.Substring(basenameLoc, basenameLen)));
			}
			else
			{
				streetName.name = string.Empty;
			}
			if (mno.typAft.len != 0)
			{
				streetName.af_type = normalize(Encoding.UTF8.GetString(nameInBytes.Substring(mno.typAft.pos, mno.typAft.len)));
			}
			else
			{
				streetName.af_type = string.Empty;
			}
			if (mno.suffix.len != 0)
			{
				streetName.suffix = normalize(Encoding.UTF8.GetString(nameInBytes.Substring(mno.suffix.pos, mno.suffix.len)));
			}
			else
			{
				streetName.suffix = string.Empty;
			}
			streetName.postcode = string.Empty;
			streetName.region = string.Empty;
			streetName.city = string.Empty;
			streetName.subregion = new string[0];
			return streetName;
		}

		/// <summary>
		/// Unlike ExtractNameInfo, nothing is normalized here. Prefix, types and suffix are cut
		/// only when hasNameInfo is nonzero and stay empty otherwise. The base name is always cut
		/// from baseLoc and baseLen.
		/// </summary>
		internal static void GetStreetNameSections(string name, GBMarshalHelper.gb_name_info ninfo, out string prefix, out string typbef, out string bn, out string typaft, out string suffix)
		{
			prefix = string.Empty;
			typbef = string.Empty;
			bn = string.Empty;
			typaft = string.Empty;
			suffix = string.Empty;

			var nameInBytes = Encoding.UTF8.GetBytes(name);
			if (ninfo.hasNameInfo != 0)
			{
				prefix = Encoding.UTF8.GetString(nameInBytes.Substring(ninfo.mno.prefix.pos, ninfo.mno.prefix.len));
				typbef = Encoding.UTF8.GetString(nameInBytes.Substring(ninfo.mno.typBef.pos, ninfo.mno.typBef.len));
				typaft = Encoding.UTF8.GetString(nameInBytes.Substring(ninfo.mno.typAft.pos, ninfo.mno.typAft.len));
				suffix = Encoding.UTF8.GetString(nameInBytes.Substring(ninfo.mno.suffix.pos, ninfo.mno.suffix.len));
			}
			bn = Encoding.UTF8.GetString(nameInBytes.Substring(ninfo.baseLoc, ninfo.baseLen));
		}
		#endregion

		/// <summary>
		/// Built once, with one entry per name id and index-aligned with Names.
		/// </summary>
		public NameInformation[] NameInformation
		{
			get
			{
				InitializeNameInfoArray();
				return _nameInfoArray;
			}
		}

		/// <summary>
		/// Rebuilt as a new array from the NameInformation objects on every read, so GetNameInfo's
		/// index refers to the same position in Names.
		/// </summary>
		private GBMarshalHelper.gb_name_info[] NameInfo
		{
			get
			{
				InitializeNameInfoArray();
				return _nameInfoArray.ConvertAll(x => x.Nameinfo);
			}
		}

		private void InitializeNameInfoArray()
		{
			if (_nameInfoArray == null)
			{
				// Each entry gets the name, the file number from FeatureInfo and the name id at
				// the same index.
				_nameInfoArray = Nameids.ForeachIndexIn(x =>
				{
					var ret = new NameInformation(Names[x], (int)this.FeatureInfo.file, Nameids[x]);

					return ret;
				});
			}
		}
		/// <summary>
		/// Returns the first name, or an empty string for an unnamed street.
		/// </summary>
		public override string ToString()
		{
			return Names != null && Names.Length > 0 ? Names[0] : string.Empty;
		}

		[Serialize(SerializeAs = "names")]
		internal string[] Names
		{
			get
			{
				LoadNames();
				return _names;
			}
			// Sets the field directly without loading. Names still pending from the native record
			// would replace this value on the next read.
			set { _names = value; }
		}

		private Street.StreetName[] _streetNameDetailsForLazyLoading;
		private NameInformation[] _nameInfoArray;
		private string[] _names;
		private uint[] _nameids;

		[Serialize(SerializeAs = "leftzip")]
		[Unobfuscated]
		internal uint LeftZip;

		[Serialize(SerializeAs = "rightzip")]
		[Unobfuscated]
		internal uint RightZip;
		internal uint[] Nameids
		{
			get
			{
				LoadNames();
				return _nameids;
			}
			set { _nameids = value; }
		}

		[Serialize] internal int Flags;

		public StreetType StreetType { get { return StreetTypeFromFlags(Flags); } }

		/// <summary>
		/// The low three bits give a type from 0 to 7, and the result is 1 shifted left by it.
		/// Flags 0x86 have the 0x80 bit set, so type becomes 0 and the result is 1. Flags 0x07 give
		/// 7, which is capped to 4 and yields 16. The result is always 1, 2, 4, 8 or 16.
		/// </summary>
		internal static StreetType StreetTypeFromFlags(int flags)
		{
			int type = flags & 0x7; 			//3 bits from little end
			if((flags & 0x80) == 0x80)
			{
				type = 0; // If this is a roundabout treat the street type as a motorway
			}
			else
			{
				if(type > 4)					//Cap the street type at 4
				{
					type = 4;
				}
			}
			return (StreetType)(1 << type);
		}

		/// <summary>
		/// Bit 0x10 of the flags marks a ramp.
		/// </summary>
		internal static bool IsRampFromFlags(int flags)
		{
			return (flags & 0x10) > 0;
		}

		public virtual Rectangle BoundingBox
		{
			get
			{
				// Starts with the minimum corner at uint.MaxValue and the maximum corner at 0, so
				// the first point sets both corners.
				Rectangle boundingBox = new Rectangle();
				boundingBox.x1 = boundingBox.y1 = uint.MaxValue;
				boundingBox.x2 = boundingBox.y2 = 0;

				GeoBaseUtil.CalcBoundingBox(ref boundingBox, this.Points);

				return boundingBox;
			}
		}

		[Serialize]
		public LatLon[] Points;
		
		virtual public StreetLink[] Links
		{
			get
			{
				// Locks the Points array so that concurrent first reads build the links only once.
				lock (Points)
				{
					if (_links == null)
					{
						if (Repository.IsCurrentRepositoryGeoStream)
							_links = RemoteDataQuery.QueryStreetLinks(Points);
						else
						{
							// The local path builds exactly _numLinks links, looking each one up
							// by its index within this feature.
							_links = new LocalStreetLink[_numLinks];
							for (uint i = 0; i < _numLinks; i++)
							{
								_links[i] = LocalStreetLink.GetStreetLink(FeatureInfo, i);
							}
						}
					}
				}

				return _links;
			} 
		}


		virtual public List<PointAddress> PointAddresses
		{
			get
			{
				// Computed once and cached. Link ids are deduplicated so that each link's
				// addresses are queried once.
				if (_pointAddresses == null)
				{
					_pointAddresses = new List<PointAddress>();
					var linkIds = Links.ConvertAll(o => o.LinkId).Distinct();

					// The country of the first link is used for every local query; a street with
					// no links gets Country.Unknown.
					var country = (Links.Length > 0) ? (Country)Links[0].Flags.Country : Country.Unknown;
					
					foreach (var linkId in linkIds)
					{
						PointAddress[] pointAddresses;
						if (Repository.IsCurrentRepositoryGeoStream)
							pointAddresses = RemoteDataQuery.QueryPointAddresses(linkId);
						else
							pointAddresses = LocalDataQuery.QueryPointAddresses(linkId, country);

						_pointAddresses.AddRange(pointAddresses);
					}
				}

				return _pointAddresses;
			}
		}

		[Serialize(SerializeAs = "link_id")]
		[Unobfuscated]
		internal FeatureInfo FeatureInfo;

		[Serialize(SerializeAs = "num_links")]
		[Unobfuscated]
		uint _numLinks;

		[Serialize(SerializeAs = "m_links", StopAtVersion = "3.9.3.2")]
		protected StreetLink[] _links;
		protected List<PointAddress> _pointAddresses;

		/// <summary>
		/// Visits the first point of every link and, for the last link only, its end point as well.
		/// The crosses dictionary is shared across the points, so a cross-street name already found
		/// at an earlier point is not reported again at a later one.
		/// </summary>
		internal List<LatLon> GetIntersections()
		{
			var crosses = new Dictionary<string, CrossStreet>();
			var intersetions = new List<LatLon>();
			for(int i = 0; i < Links.Length; i++)
			{
				GetCrossAtPoint(crosses, this, Links[i].FirstPoint, intersetions);
				if(i == Links.Length - 1)
				{
					GetCrossAtPoint(crosses, this, Links[i].LastPoint, intersetions);
				}
			}
			return intersetions;
		}

		internal List<CrossStreet> GetCrossStreetData()
		{
			var crosses = new Dictionary<string, CrossStreet>();
			var rampCross = new Dictionary<string, CrossStreet>();
			return GetCrossStreetData(crosses, rampCross);
		}

		/// <summary>
		/// Cross streets found directly go in first. A ramp result is added only when no direct
		/// result has the same joined name. Callers may pass in filled dictionaries to collect
		/// results from several streets.
		/// </summary>
		internal List<CrossStreet> GetCrossStreetData(Dictionary<string, CrossStreet> crosses, Dictionary<string, CrossStreet> rampCross)
		{
			GetCrossStreetsAtAllLinks(crosses, rampCross);
			foreach (string rampKey in rampCross.Keys)
			{
				if (!crosses.ContainsKey(rampKey))
				{
					crosses.Add(rampKey, rampCross[rampKey]);
				}
			}
			return new List<CrossStreet>(crosses.Values);
		}

		private void GetCrossStreetsAtAllLinks(Dictionary<string, CrossStreet> crosses, Dictionary<string, CrossStreet> rampCross)
		{
			// Z levels are stripped so that points at different levels but the same position still
			// count as shared.
			var originalPoints = new Set<LatLon>(Points.ConvertAll(point => point.WithNoZLevel));
			var streets = DataQuery.QueryStreets(Points, StreetType.ALL);
			var originalNameCrossesList = new List<CrossStreet>();
			foreach (var street in streets)
			{
				// Reads the first link of every returned street, so each street is expected to
				// have at least one link. Streets whose first link is flagged INTERINTER are left
				// to GetCrossViaIntersection.
				if (!street.Links[0].Flags.INTERINTER && !this.Equals(street))
				{
					var crossName = GetAllNames(street);
					LatLon locationOfCross;
					if (StreetCrossesSet(originalPoints, street, out locationOfCross))
					{
						var crossStreet = new CrossStreet(street, locationOfCross);
						// The first street found under a joined name wins. Unnamed streets are not
						// keyed but are still kept in the list so that their ramps can be
						// followed.
						if (!string.IsNullOrEmpty(crossName) && !crosses.ContainsKey(crossName))
						{
							crosses.Add(crossName, crossStreet);
						}
						originalNameCrossesList.Add(crossStreet);
					}
				}
			}
			GetCrossViaIntersection(this, streets, rampCross, originalPoints);
			foreach (var i in originalNameCrossesList)
			{
				var streetLinks = i.Street.Links;
				if (streetLinks.Length > 0 && streetLinks[0].Flags.RAMP)
				{
					GetCrossViaRamp(this, i, rampCross);
				}
			}
		}

		/// <summary>
		/// For each other street that has a roundabout or INTERINTER link and shares a point with
		/// this one, it follows the connected links from the first shared point. Results go into
		/// the ramp dictionary, not the direct one.
		/// </summary>
		private void GetCrossViaIntersection(Street original, Street[] streets, Dictionary<string, CrossStreet> rampCross, Set<LatLon> originalPoints)
		{

			foreach (var street in streets)
			{
				if (!original.Equals(street))
				{
					foreach (var link in street.Links)
					{
						LatLon intersection;
						var connectedLinks = new List<StreetLink>();
						if (link.Flags.ROUNDABOUT || link.Flags.INTERINTER)
						{
							if (StreetCrossesSet(originalPoints, street, out intersection))
							{
								GetConnectingEnds(original, rampCross, connectedLinks, intersection);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Recursively walks from an end point through connecting roundabout and INTERINTER links
		/// to their other ends. connectedLinks records the link ids already followed, which stops
		/// the walk on loops. Any other link that ends at the current point adds its street under
		/// its joined name, located at that point.
		/// </summary>
		private void GetConnectingEnds(Street original, Dictionary<string, CrossStreet> crosses, List<StreetLink> connectedLinks, LatLon intersection)
		{
			var streets = DataQuery.QueryStreets(new BoundingBox(intersection), StreetType.ALL);
			foreach (var street in streets)
			{
				if (!original.Equals(street))
				{
					foreach (var link in street.Links)
					{
						if (IntersectAtEnds(link, intersection))
						{
							var crossName = GetAllNames(street);
							if (link.Flags.ROUNDABOUT || link.Flags.INTERINTER)
							{
								if (!connectedLinks.Exists(m => m.LinkId == link.LinkId))
								{
									connectedLinks.Add(link);
									GetConnectingEnds(original, crosses, connectedLinks, AlternateEnd(link, intersection));
								}
							}
							else
							{
								if (!crosses.ContainsKey(crossName) && !string.IsNullOrEmpty(crossName))
								{
									crosses.Add(crossName, new CrossStreet(street, intersection));
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the end opposite latlon; if latlon matches neither end, FirstPoint is returned.
		/// </summary>
		private LatLon AlternateEnd(StreetLink link, LatLon latlon)
		{
			LatLon result = link.FirstPoint;
			if(result == latlon)
			{
				result = link.LastPoint;
			}
			return result;
		}

		private bool IntersectAtEnds(StreetLink link, LatLon intersection)
		{
			return link.FirstPoint == intersection || link.LastPoint == intersection;
		}
		
		/// <summary>
		/// Uses only ramp-end records whose intersection equals the crossing exactly. Streets found
		/// at the ramp's end locations are stored with the crossing point, not the place they were
		/// found. The crossing street and the original are excluded by FeatureInfo.
		/// </summary>
		private void GetCrossViaRamp(Street originalStreet, CrossStreet crossStreet, Dictionary<string, CrossStreet> rampCross)
		{
			var rampEnds = GBMarshalHelper.QueryRampEnds(new BoundingBox(crossStreet.Intersection));
			foreach(var rampEnd in rampEnds)
			{
				if (crossStreet.Intersection == rampEnd.Intersection)
				{
					var rampEndLocations = rampEnd.RampEndLocations;
					foreach (var rampEndLocation in rampEndLocations)
					{
						var streets = DataQuery.QueryStreets(new BoundingBox(rampEndLocation), StreetType.ALL);
						foreach (var street in streets)
						{
							if (crossStreet.Street.FeatureInfo != street.FeatureInfo && originalStreet.FeatureInfo != street.FeatureInfo)
							{
								var streetName = GetAllNames(street);
								if (!string.IsNullOrEmpty(streetName) && !rampCross.ContainsKey(streetName))
								{
									rampCross.Add(GetAllNames(street), new CrossStreet(street, crossStreet.Intersection));
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the first point, in the street's own order, whose Z-stripped form is in the set.
		/// The returned point keeps its Z level, and LatLon.Empty is returned when nothing matches.
		/// </summary>
		private bool StreetCrossesSet(Set<LatLon> setOfPoints, Street street, out LatLon result)
		{
			result = LatLon.Empty;
			foreach (var point in street.Points)
			{
				if (setOfPoints.Contains(point.WithNoZLevel))
				{
					result = point;
					return true;
				}
			}
			return false;
		}

		private void GetCrossAtPoint(Dictionary<string, CrossStreet> crosses, Street street, LatLon point, List<LatLon> outIntersections)
		{
			var foundCross = GetCrossAtPoint(crosses, street, point);

			if (outIntersections != null && foundCross)
			{
				outIntersections.Add(point);
			}

		}

		/// <summary>
		/// point is stripped of its Z level before both the query and the equality tests below.
		/// Streets with the same name list as street, including street itself, are skipped.
		/// </summary>
		private bool GetCrossAtPoint(Dictionary<string, CrossStreet> crosses, Street street, LatLon point)
		{
			var bb = new BoundingBox();
			point = point.WithNoZLevel;
			bb.Add(point);

			var streets = DataQuery.QueryStreets(bb, StreetType.ALL);
			var foundCross = false;
			foreach (var cross in streets)
			{
				var haveSameName = HaveSameName(street, cross);

				if (!haveSameName)
				{
					var key = GetAllNames(cross);			
					if (cross.Links[0].Flags.ROUNDABOUT)
					{
						var foundPoint = false;
						// A roundabout counts only if the point is the first point of one of its
						// links or the end of its last link.
						for (var i = 0; i < cross.Links.Length; i++)
						{
							if (cross.Links[i].FirstPoint == point)
							{
								foundPoint = true;
								break;
							}
							if (i == cross.Links.Length - 1 && cross.Links[i].LastPoint == point)
							{
								foundPoint = true;
								break;
							}
						}
						if (foundPoint)
						{
							// Once a cross is found at this point, the || short-circuits, so later
							// streets at the same point are neither checked nor recorded.
							foundCross = foundCross || GetCrossAtRoundabout(crosses, cross, street);
						}
					}
					else if (!crosses.ContainsKey(key))
					{
						foundCross = foundCross || CheckCrossesPoint(crosses, point, cross, key);
					}
				}
			}
			return foundCross;
		}


		/// <summary>
		/// Unnamed streets never count. Dictionary.Add throws on a duplicate key, so callers check
		/// ContainsKey first.
		/// </summary>
		private bool CheckCrossesPoint(Dictionary<string, CrossStreet> crosses, LatLon point, Street cross, string key)
		{
			if (cross.Names.Length != 0)
			{
				for (var i = 0; i < cross.Points.Length; i++)
				{
					if (cross.Points[i] == point)
					{
						crosses.Add(key, new CrossStreet(cross, point));
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Searches the box around the first points of all roundabout links and records each
		/// differently named street that passes through any of those points. After one point
		/// succeeds the loop breaks, so a key is never added twice.
		/// </summary>
		private bool GetCrossAtRoundabout(Dictionary<string, CrossStreet> crosses, Street roundabout, Street street)
		{
			var bb = new BoundingBox();
			var roundaboutPoints = new LatLon[roundabout.Links.Length];
			var foundCross = false;

			for (var i = 0; i < roundabout.Links.Length; i++)
			{
				roundaboutPoints[i] = roundabout.Links[i].FirstPoint;
				bb.Add(roundaboutPoints[i]);
			}
			var streets = DataQuery.QueryStreets(bb, StreetType.ALL);
				
			foreach (var cross in streets)
			{
				if (cross != roundabout && !HaveSameName(cross, street))
				{
					var key = GetAllNames(cross);
					if (!crosses.ContainsKey(key))
					{
						foreach (var p in roundaboutPoints)
						{
							if (CheckCrossesPoint(crosses, p, cross, key))
							{
								foundCross = true;
								break;
							}
						}
					}	
				}
			}
			return foundCross;
		}

	

		/// <summary>
		/// True only for equal counts and pairwise equal names in the same order, so two unnamed
		/// streets count as having the same name.
		/// </summary>
		private static bool HaveSameName(Street street, Street cross)
		{
			var haveSameName = false;
			if (cross.Names.Length == street.Names.Length)
			{
				haveSameName = true;
				for (var i = 0; i < cross.Names.Length; i++)
				{
					if (cross.Names[i] != street.Names[i])
					{
						haveSameName = false;
						break;
					}
				}
			}
			return haveSameName;
		}
		/// <summary>
		/// Trims each name and joins them with ", ": [" Main St ", "SR 9"] becomes "Main St, SR 9".
		/// An unnamed street gives an empty string, which most callers refuse as a key.
		/// </summary>
		private static string GetAllNames(Street cross)
		{
			var name = new StringBuilder();
			for (var i = 0; i < cross.Names.Length; i++)
			{
				if (i > 0)
				{
					name.Append(", ");
				}
				name.Append(cross.Name[i].Trim());
			}
			return name.ToString();
		}

		#region NetRemoting support

		/// <summary>
		/// Reading Links here triggers the lazy link load if it has not happened yet.
		/// </summary>
		internal void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.SetType(typeof(RemoteStreet));
			info.AddValue("BoundingBox", BoundingBox);
			info.AddValue("Flags", Flags);
			info.AddValue("links", Links);
			info.AddValue("Name", Name);
			info.AddValue("Points", Points);
		}

		#endregion

		/// <summary>
		/// Two instances are equal when they refer to the same feature, whether or not they are the
		/// same object.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as Street;
			if (other == null)
				return false;

			return other.FeatureInfo == this.FeatureInfo;
		}

		public override int GetHashCode()
		{
			return (int)FeatureInfo.offset;
		}

		
		[Unobfuscated]
		internal enum NormalizeStreetName{ 
			[Unobfuscated] 
			No, 
			[Unobfuscated] 
			Yes
		}

		/// <summary>
		/// Keeps one raw native name slot until LoadNames decodes it.
		/// </summary>
		private struct StreetName
		{
			public GBMarshalHelper.gb_string Name;
			public uint NameId;
			public GBMarshalHelper.gb_name_info NameInfo;
		}
	}
}
