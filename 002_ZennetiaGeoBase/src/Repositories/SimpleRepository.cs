using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Transactional;

namespace Zennetia.GeoBase.Repositories
{
	/// <summary>
	/// One map data set loaded by the native library: a folder holding a street table
	/// (streets.txt) and the files the other parts read from it.
	/// </summary>
	public class SimpleRepository : LocalRepository
	{
		const string StreetTableFilename = "streets.txt";
		const int DefaultBufferSize = 4096;

		Country[] _countries;
		Dictionary<string, string> _info;
		Dictionary<Country, DrivingSide> _drivingSides;

		/// <summary>
		/// Opens the repository in the folder <paramref name="filename"/>.
		/// </summary>
		public SimpleRepository(string filename)
			: this(RepositoryInterop.ReposGetRepositoryDesktop(new[] { filename }, 1, 0, 0))
		{
		}

		protected internal SimpleRepository(IntPtr native) : base(native)
		{
			lock (padlock)
			{
				nativeRepositories[Native] = new WeakReference(this);
			}
		}

		/// <summary>
		/// The repository's number: the file of the features it holds.
		/// </summary>
		public uint Id
		{
			get { return RepositoryInterop.ReposGetId(Native); }
		}

		/// <summary>
		/// The folder the repository was loaded from.
		/// </summary>
		public string FileName
		{
			get { return StringUtil.UTF8PtrToString(RepositoryInterop.ReposGetFilename(Native)); }
		}

		/// <summary>
		/// The open repository with the number <paramref name="id"/>.
		/// </summary>
		public static SimpleRepository FindRepository(uint id)
		{
			return (SimpleRepository)GetRepositoryByPtr(RepositoryInterop.ReposFindRepository((int)id));
		}

		public bool FileExists(string filename)
		{
			return RepositoryInterop.ReposFileExists(Native, filename) != 0;
		}

		public Stream GetFileStream(string filename)
		{
			return GetFileStream(filename, DefaultBufferSize);
		}

		public Stream GetFileStream(string filename, int bufferSize)
		{
			return new BufferedStream(new GBFSStream(this, filename), bufferSize);
		}

		public override string ToString()
		{
			return FileName;
		}

		/// <summary>
		/// The countries the street table's links lie in.
		/// </summary>
		public override Country[] Countries
		{
			get
			{
				if (_countries == null)
				{
					var countries = new List<Country>();
					for (int i = 0; ; i++)
					{
						var country = (Country)RepositoryInterop.ReposGetCountryById(Native, i);
						if (country == Country.Unknown)
							break;
						countries.Add(country);
					}
					_countries = countries.ToArray();
				}
				return _countries;
			}
		}

		public override string[] Regions
		{
			get
			{
				string region;
				return Info.TryGetValue("region", out region) ? new[] { region } : new string[0];
			}
		}

		public override string VendorVersion
		{
			get { return InfoValue("vendor"); }
		}

		public override string CopyrightString
		{
			get { return InfoValue("copyright"); }
		}

		public override bool HasGlobalData
		{
			get { return InfoValue("global") == "yes"; }
		}

		public override DrivingSide GetDrivingSide(Country country)
		{
			ReadHeader();
			DrivingSide side;
			return _drivingSides.TryGetValue(country, out side) ? side : DrivingSide.Unknown;
		}

		/// <summary>
		/// The repository does not know where in a country its streets lie, so it names every
		/// country it holds.
		/// </summary>
		public override Country[] GetCountriesIn(BoundingBox bb)
		{
			return Countries;
		}

		public override List<SimpleRepository> GetRepositoriesForCountry(Country country)
		{
			var repositories = new List<SimpleRepository>();
			if (HasCountry(country))
				repositories.Add(this);
			return repositories;
		}

		internal override bool HasLocationTries(Country country)
		{
			return FileExists(IndividualAutocompleteGeocoder.GetStreetsLocationTrieFilename(country))
				&& FileExists(IndividualAutocompleteGeocoder.GetRegionsLocationTrieFilename(country));
		}

		internal bool SupportsACGC(Country country)
		{
			return HasCountry(country) && HasLocationTries(country);
		}

		/// <summary>
		/// The postcode pattern of the country's normalization profile (Postcoder.SplitPostcode);
		/// null when the repository has no autocomplete data for the country.
		/// </summary>
		internal Regex GetPostcodeRegexForCountry(Country country)
		{
			return SupportsACGC(country) ? GetNormalizationProfile(country).PostcodeRegex : null;
		}

		internal override bool HasDrillDownGeoCoder(Country country)
		{
			return HasCountry(country) && FileExists(IndividualAutocompleteGeocoder.GetRegionsFilename(country));
		}

		internal override IndividualDrillDownGeoCoder[] GetDrillDownGeoCoders(Country country)
		{
			if (!HasDrillDownGeoCoder(country))
				return new IndividualDrillDownGeoCoder[0];
			return new IndividualDrillDownGeoCoder[] { new IndividualLocationTrieDrillDownGeoCoder(Id, country) };
		}

		internal override IndividualAutocompleteGeocoder[] GetACGeoCoders(Country country)
		{
			if (!SupportsACGC(country))
				return new IndividualAutocompleteGeocoder[0];
			return new[] { new IndividualAutocompleteGeocoder(this, country) };
		}

		/// <summary>
		/// The street table carries no address parser of its own.
		/// </summary>
		internal override IGeoCoder FindGeoCoder(Country country)
		{
			return null;
		}

		internal override TransactionalRepository[] GetTransactionals(string filename, bool skipLicensing, Country[] countries, BoundingBox boundingBox)
		{
			if (!FileExists(filename) || (countries != null && !Array.Exists(countries, HasCountry)))
				return new TransactionalRepository[0];
			return new[] { new TransactionalRepository(Path.Combine(FileName, filename), skipLicensing, FileAccess.Read) };
		}

		/// <summary>The maker of the map data.</summary>
		public string VendorName
		{
			get { return InfoValue("vendor"); }
		}

		Dictionary<string, CustomTable> _customTables;

		/// <summary>
		/// The custom data tables the repository carries, by lower-case name: the custom records of
		/// the street table, with the indices of its custom_index records (by lower-case name) and
		/// their custom_normalize records.
		/// </summary>
		public Dictionary<string, CustomTable> CustomTables
		{
			get
			{
				lock (padlock)
				{
					if (_customTables == null)
						_customTables = ReadCustomTables();
				}
				return _customTables;
			}
		}

		Dictionary<string, CustomTable> ReadCustomTables()
		{
			var tables = new Dictionary<string, CustomTable>();
			using (var reader = new StreamReader(GetFileStream(StreetTableFilename)))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string[] fields = Array.ConvertAll(line.Split('|'), field => field.Trim());
					string kind = fields[0].ToLowerInvariant();
					CustomTable table;
					CustomIndex index;
					if (kind == "custom" && fields.Length == 3)
						tables[fields[1].ToLowerInvariant()] = new CustomTable(fields[1], fields[2]);
					else if (kind == "custom_index" && fields.Length == 4 && tables.TryGetValue(fields[1].ToLowerInvariant(), out table))
						table.Indices[fields[2].ToLowerInvariant()] = new CustomIndex(fields[3]);
					else if (kind == "custom_normalize" && fields.Length == 5 && tables.TryGetValue(fields[1].ToLowerInvariant(), out table)
						&& table.Indices.TryGetValue(fields[2].ToLowerInvariant(), out index))
						index.Normalizers.Add(new QueryNormalizer { Match = fields[3], ReplaceWith = fields[4] });
				}
			}
			return tables;
		}

		/// <summary>
		/// Whether the repository's data serves the feature: a street table serves mapping,
		/// reverse and forward geocoding and routing.
		/// </summary>
		public bool Supports(FeatureSupport feature)
		{
			const FeatureSupport served = FeatureSupport.SupportMapping | FeatureSupport.SupportReverseGeocoding
				| FeatureSupport.SupportForwardGeocoding | FeatureSupport.SupportRouting;
			return (feature & ~served) == 0;
		}

		Dictionary<Country, List<string>> _countryRegions;

		/// <summary>The regions (states, provinces) of the country the repository covers: the states its links name.</summary>
		internal List<string> GetCountryRegions(Country country)
		{
			lock (padlock)
			{
				if (_countryRegions == null)
					_countryRegions = ReadCountryRegions();
			}
			List<string> regions;
			return _countryRegions.TryGetValue(country, out regions) ? new List<string>(regions) : new List<string>();
		}

		/// <summary>The states of the link records of the street table, by country.</summary>
		Dictionary<Country, List<string>> ReadCountryRegions()
		{
			const int StateField = 13, CountryField = 14;
			var countryByName = new Dictionary<string, Country>();
			var regions = new Dictionary<Country, List<string>>();
			using (var reader = new StreamReader(GetFileStream(StreetTableFilename)))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string[] fields = line.Split('|');
					string kind = fields[0].Trim().ToLowerInvariant();
					if (kind == "country" && fields.Length == 4)
						countryByName[fields[1].Trim()] = (Country)int.Parse(fields[2].Trim());
					Country country;
					if (kind != "link" || fields.Length <= CountryField || !countryByName.TryGetValue(fields[CountryField].Trim(), out country))
						continue;
					string state = fields[StateField].Trim();
					if (!regions.ContainsKey(country))
						regions[country] = new List<string>();
					if (state != string.Empty && !regions[country].Contains(state))
						regions[country].Add(state);
				}
			}
			return regions;
		}

		/// <summary>The name as text-to-speech should say it.</summary>
		internal string GetTTSStreetName(NameInformation name, Country country)
		{
			// The parts the data marks in the name (prefix, type before or after, suffix) are said
			// in full: each becomes the primary spelling of the substitute set of its kind that
			// holds it. They are replaced from the last, so the earlier positions stay valid.
			var info = name.Nameinfo.mno;
			var parts = new List<KeyValuePair<PosLenPair, NormalizationProfile.SubstituteType>>
			{
				new KeyValuePair<PosLenPair, NormalizationProfile.SubstituteType>(info.suffix, NormalizationProfile.SubstituteType.StreetNameSuffix),
				new KeyValuePair<PosLenPair, NormalizationProfile.SubstituteType>(info.typAft, NormalizationProfile.SubstituteType.StreetTypeAfter),
				new KeyValuePair<PosLenPair, NormalizationProfile.SubstituteType>(info.typBef, NormalizationProfile.SubstituteType.StreetTypeBefore),
				new KeyValuePair<PosLenPair, NormalizationProfile.SubstituteType>(info.prefix, NormalizationProfile.SubstituteType.StreetNamePrefix),
			};
			parts.Sort((a, b) => b.Key.pos.CompareTo(a.Key.pos));
			var bytes = new List<byte>(System.Text.Encoding.UTF8.GetBytes(name.FullName));
			var profile = GetNormalizationProfile(country);
			foreach (var part in parts)
			{
				if (part.Key.len == 0 || part.Key.pos + part.Key.len > bytes.Count)
					continue;
				var word = System.Text.Encoding.UTF8.GetString(bytes.GetRange(part.Key.pos, part.Key.len).ToArray());
				var sets = profile.GetIndexedSubstituteSetsOfTypeAndWordPosition(part.Value, NormalizationProfile.WordPosition.WholeWord)
					.Find(word, 0, MathUtil.EditDistanceOptions.BonusStartsMatch, MathUtil.IncrementalEditDistanceOptions.Levenshtein, false, false);
				foreach (var found in sets)
				{
					if (found.Result.PrimaryName == null || !string.Equals(found.MatchedKey, word, StringComparison.OrdinalIgnoreCase))
						continue;
					bytes.RemoveRange(part.Key.pos, part.Key.len);
					bytes.InsertRange(part.Key.pos, System.Text.Encoding.UTF8.GetBytes(found.Result.PrimaryName));
					break;
				}
			}
			return System.Text.Encoding.UTF8.GetString(bytes.ToArray());
		}

		/// <summary>The file of a country's address normalization profile (NormalizationProfileReader's format).</summary>
		internal static string GetNormalizationProfileFilename(Country country)
		{
			return "ddgc_normprofile_" + CountryToString.QuickToString(country) + ".lnp";
		}

		/// <summary>The region levels below the country a street table names: the state and the city.</summary>
		const int StreetTableSubregionLevels = 2;

		readonly Dictionary<Country, NormalizationProfile> _normalizationProfiles = new Dictionary<Country, NormalizationProfile>();

		/// <summary>
		/// The country's normalization profile, read once from the repository's profile file;
		/// DataProblemException when the repository has none for the country.
		/// </summary>
		internal override NormalizationProfile GetNormalizationProfile(Country country)
		{
			lock (_normalizationProfiles)
			{
				NormalizationProfile profile;
				if (_normalizationProfiles.TryGetValue(country, out profile))
					return profile;
				string filename = GetNormalizationProfileFilename(country);
				if (!HasCountry(country) || !FileExists(filename))
					throw new Exceptions.DataProblemException("This repository does not have normalization data for " + CountryToString.QuickToString(country));
				using (var stream = GetFileStream(filename))
				{
					if (!NormalizationProfileReader.IsUsableVersion(stream))
						throw new Exceptions.DataProblemException("The normalization data for " + CountryToString.QuickToString(country) + " is of an unknown version");
					profile = new NormalizationProfile(new NormalizationProfileReader(stream, StreetTableSubregionLevels), new Addresses.UnitFormat());
				}
				_normalizationProfiles[country] = profile;
				return profile;
			}
		}

		internal TypeBeforeDetector GetTypeBeforeDetector(Country country)
		{
			return new TypeBeforeDetector(this, country);
		}

		internal TypeAfterDetector GetTypeAfterDetector(Country country)
		{
			return new TypeAfterDetector(this, country);
		}

		/// <summary>The route flags the map data numbers flag.</summary>
		internal RouteFlag GetFullFlags(int flag)
		{
			lock (_fullFlags)
			{
				RouteFlag flags;
				if (!_fullFlags.TryGetValue(flag, out flags))
				{
					flags = new RouteFlag((int)Id, RepositoryInterop.ReposGetFullFlags(Native, flag), 0);
					_fullFlags[flag] = flags;
				}
				return flags;
			}
		}

		readonly Dictionary<int, RouteFlag> _fullFlags = new Dictionary<int, RouteFlag>();

		string InfoValue(string key)
		{
			string value;
			return Info.TryGetValue(key, out value) ? value : string.Empty;
		}

		Dictionary<string, string> Info
		{
			get
			{
				ReadHeader();
				return _info;
			}
		}

		/// <summary>
		/// Reads the info and country records at the head of the street table; the native
		/// library has checked the table when it loaded it.
		/// </summary>
		void ReadHeader()
		{
			if (_info != null)
				return;
			var info = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			var drivingSides = new Dictionary<Country, DrivingSide>();
			using (var reader = new StreamReader(GetFileStream(StreetTableFilename)))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string[] fields = line.Split('|');
					string kind = fields[0].Trim().ToLowerInvariant();
					if (kind == "node" || kind == "link")
						break;
					if (kind == "info" && fields.Length == 3)
						info[fields[1].Trim()] = fields[2].Trim();
					else if (kind == "country" && fields.Length == 4)
						drivingSides[(Country)int.Parse(fields[2].Trim())] =
							fields[3].Trim().ToLowerInvariant() == "left" ? DrivingSide.Left : DrivingSide.Right;
				}
			}
			_drivingSides = drivingSides;
			_info = info;
		}
	}
}
