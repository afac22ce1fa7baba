/*
 * Turns free-text addresses into structured geocoder search records and supplies the lookup tables
 * that go with them. Parse lowercases and strips accents from the input and runs an AddressParser
 * that is loaded lazily and shared by all instances. It then copies each accepted parsing's fields
 * into a gb_geocode_addr, whose strings are UTF-8 pointers in unmanaged memory, and into a
 * matching StreetAddressMatch that holds trimmed managed strings. The lexicon, parser, type-mapper
 * and state-mapper files are read from the container named at construction, preferring a file
 * prefixed with the current Country over a generic one, and each is loaded on first use.
 * StringUtil supplies the accent folding, template expansion and UTF-8 marshalling; the remaining
 * types hold batch results, coordinates with separate double fields, zoom tables and JSON
 * serialization helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase;
using Zennetia.GeoBase.GeoCoding;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;
using Substring = Zennetia.GeoBase.GeoCoding.AddressParser.Substring;
using Zennetia.GeoBase.Exceptions;
using System.Reflection;
using System.Linq;

// ReSharper disable SuggestUseVarKeywordEverywhere
// ReSharper disable SuggestUseVarKeywordEvident

internal class HmmGeocoder : IGeoCoder, ITokenComparator, ITypeMapProvider, IStateMapProvider, IConfidenceProfileProvider
{
	/// <summary>
	/// Loads on first read: reads confidence_profile.txt from the repository at filename into a
	/// table-based profile, or uses the default profile for Country.Unknown when that file is
	/// absent. No lock guards the null check, so concurrent first reads may each load a profile and
	/// the last assignment wins.
	/// </summary>
	public IConfidenceProfile ConfidenceProfile
	{
		get
		{
			// Lazy load confidence profile
			if (m_cp == null)
			{
				using (var repository = new SimpleRepository(filename))
				{
                    if (repository.FileExists("confidence_profile.txt"))
                    {
                        using (var confidenceText = repository.GetFileStream("confidence_profile.txt"))
                        {
                            m_cp = new TableBasedConfidenceProfile(confidenceText);
                        }
                    }
                    else
                    {
                        m_cp = Zennetia.GeoBase.Internal.ConfidenceProfile.GetProfile(Country.Unknown);
                    }
				}
			}

			return m_cp;
		}
	}

	/// <summary>
	/// Replaces the cached profile, so the getter skips the file while it is non-null; passing null
	/// makes the next read load it again.
	/// </summary>
	public void SetConfidenceProfile(IConfidenceProfile cp)
	{
		m_cp = cp;
	}

	private IConfidenceProfile m_cp;
	private DrillDownGeoCoder ddgc;
	private bool sfi;
	private string filename;
	/// <summary>
	/// Static, so setting Country on any instance changes it for every HmmGeocoder; the shared
	/// parser and the lazily built maps keep whatever country was current when they were loaded.
	/// </summary>
	internal static Country the_country = Country.Unknown;

	/// <summary>
	/// Guards the one-time creation of the static parser in LoadParser.
	/// </summary>
	private static object padlock = new object();
	/// <summary>
	/// Shared by all instances; built by LoadParser and cleared by Reset.
	/// </summary>
	private static AddressParser parser = null;
	private const string _version = "";
    private TypeMapperGraph tmGraph;

	/// <summary>
	/// When true, Parse keeps hyphens in street base names and also skips trimming them.
	/// </summary>
	internal static bool dontReplaceHyphens = false;
    /// <summary>
    /// Filled together with stl by InitTypeMap: lts maps the first column of each type-mapper line
    /// to the second, and stl maps the reverse.
    /// </summary>
    private Dictionary<string, string> lts;
    private Dictionary<string, string> stl;

	public Country Country
	{
		get { return the_country; }
		set { the_country = value; }
	}

	public GeocodeAddress CreateAddress(gb_geocode_addr address)
	{
		return new HMMGeocodeAddress(address);
	}

	/// <summary>
	/// Uses the shared parser without loading it, so a Parse must have run since startup or the
	/// last Reset.
	/// </summary>
	public uint GetToken(string tok, out string val)
	{
		return parser.GetToken(tok, out val);
	}

	/// <summary>
	/// Drops the shared parser so the next Parse reloads the lexicon and parser files, for example
	/// for a newly set Country; this affects every instance.
	/// </summary>
	public void Reset()
	{
		parser=null;
	}

	/// <summary>
	/// Eager filter: the whole list is built before returning.
	/// </summary>
	private IEnumerable<T> FindAll<T>(IEnumerable<T> enumerable,Predicate<T> match)
	{
		List<T> result = new List<T>();
		foreach (T obj in enumerable)
		{
			if (match(obj)) result.Add(obj);
		}

		return result;
	}

	private T[] ToArray<T>(IEnumerable<T> enumerable)
	{
		List<T> list = new List<T>(enumerable);
		return list.ToArray();
	}

	/// <summary>
	/// Public entry point that collects no per-parsing diagnostics.
	/// </summary>
	public void Parse(string address, ref gb_geocode_addr[] search, ref StreetAddressMatch[] searchMatch)
	{
		Parse(address, ref search, ref searchMatch, null);
	}

	/// <summary>
	/// New arrays replace whatever the caller passed in. When iOut is given, it must hold at least
	/// as many entries as there are kept parsings, because each entry receives its
	/// StreetAddressMatch.
	/// </summary>
	private void Parse(
        string address,
        ref gb_geocode_addr[] search,
        ref StreetAddressMatch[] searchMatch,
		List<ParsingInfo> iOut
        )
	{
		LoadParser();
        List<AddressParser.Parsing> results;

        // Lowercasing and accent folding happen before parsing, so every field copied below is
        // folded text, e.g. "São Paulo" becomes "sao paulo".
        StringUtil.ReplaceAccentedChars(ref address);
        results = parser.Parse(address, iOut);

        // At most AcceptAmount parsings are kept, in the parser's order; with 5 results and
        // AcceptAmount 3, both arrays have length 3.
        search = new gb_geocode_addr[System.Math.Min(results.Count, parser.Tokeniser.AcceptAmount)];
        searchMatch = new StreetAddressMatch[System.Math.Min(results.Count, parser.Tokeniser.AcceptAmount)];

        for (int i = 0; i < parser.Tokeniser.AcceptAmount && i < results.Count; i++)
        {
            var houseNumber = 0;
            string housenumberString;
            // The first of num, num_bef and num_aft that is present supplies the house number; if
            // none is, the text is "" and the number ends up 0.
            if (results[i].Result.ContainsKey("num")) housenumberString = results[i].Result["num"];
            else if (results[i].Result.ContainsKey("num_bef")) housenumberString = results[i].Result["num_bef"];
            else if (results[i].Result.ContainsKey("num_aft")) housenumberString = results[i].Result["num_aft"];
            else housenumberString = ""; // No hn

            // When the text is not a plain integer, the right-to-left regex takes the last run of
            // digits: "12-14" gives 14 and "n 7a" gives 7. Text without digits, or digits too long
            // for an int, leaves 0.
            if (!Int32.TryParse(housenumberString, out houseNumber))
            {
                var pat = @"[0-9]+";
                // Instantiate the regular expression object.
                var r = new System.Text.RegularExpressions.Regex(pat, System.Text.RegularExpressions.RegexOptions.RightToLeft);

                // Match the regular expression pattern against a text string.
                var m = r.Match(housenumberString);
                if (m.Success) Int32.TryParse(m.Value, out houseNumber);
            }
            // zip is always 0 on this path.
            var zipcode = 0; // Zip code isn't parsed by the lexicon

            searchMatch[i] = new StreetAddressMatch();
            search[i] = new gb_geocode_addr();
            search[i].number = houseNumber;
            searchMatch[i].number = houseNumber;

            // City comes in as city, city_a or city_b, just take the latest one
            if (!TrySetCity(search, searchMatch, results, i, "city") &&
                !TrySetCity(search, searchMatch, results, i, "city_a") &&
                !TrySetCity(search, searchMatch, results, i, "city_b"))
                searchMatch[i].city = "";

			// Subregions come in as subregion0, subregion1, etc
			string[] subregions = this.ToArray
				(this.FindAll(results[i].Result.Keys,
					delegate(string x) { return x.StartsWith("subregion"); }));

			// Keys named subregionN fill slot N of an array sized by the suffix of the last key in
			// sorted order, and missing slots stay null. Example: subregion0="x" and
			// subregion2="y" give ["x", null, "y"], joined as "x\0\0y" with subregion_count 3, a
			// layout UTF8PtrToStringAdvance can walk one segment at a time.
			if (subregions.Length > 0)
			{
				// The sort compares strings, not numbers, so the chosen maximum is the lexically
				// last key.
				Array.Sort(subregions);
				string maxSubregion = subregions[subregions.Length - 1];
				int subregionCount = 0;

				// If the last key's suffix is not an integer, the whole block is skipped and the
				// match's subregion stays unset; other non-integer keys are skipped individually
				// below.
				if (Int32.TryParse(maxSubregion.Replace("subregion", ""), out subregionCount))
				{
					searchMatch[i].subregion =
						new string[subregionCount + 1];

					foreach (string subregion in subregions)
					{
						int validInt = 0;
						if (Int32.TryParse(subregion.Replace("subregion", ""),
						                   out validInt))
						{
							searchMatch[i].subregion[validInt] =
								results[i].Result[subregion].Trim();
						}
					}
                    
					string outputSubregion =
                        string.Join("\0", searchMatch[i].subregion);
					
                    search[i].subregion_count = searchMatch[i].subregion.Length;
					search[i].subregions =
						BrazilGCTools.StringUtil.StringToHGlobalUTF8(
							outputSubregion);
				}
			}

			// The unmanaged state pointer gets the untrimmed value, while region gets the trimmed
			// one.
			if (results[i].Result.ContainsKey("state"))
			{
				search[i].state = StringUtil.StringToHGlobalUTF8(results[i].Result["state"]);
                searchMatch[i].region = results[i].Result["state"].Trim();
			}
            else
                searchMatch[i].region = "";

			if (results[i].Result.ContainsKey("basename"))
			{
				// By default hyphens become spaces and the result is trimmed, so "vila-nova "
				// becomes "vila nova"; with dontReplaceHyphens the raw value goes to both records.
				bool replaceHyphens = true;

				if (dontReplaceHyphens)
				{
					replaceHyphens = false;
				}

				string searchbn;

				if (replaceHyphens)
				{
					searchbn = results[i].Result["basename"].Replace("-", " ").Trim();
				}
				else
				{
					searchbn = results[i].Result["basename"];
				}

				search[i].street = StringUtil.StringToHGlobalUTF8(searchbn);
				searchMatch[i].name = searchbn;
			}
			else
				searchMatch[i].name = "";

			// country carries the enum's integer value, and county is left as a null pointer.
			search[i].country = (int)Country;
			search[i].county = IntPtr.Zero;
			search[i].zip = zipcode;

			// TryGetValue leaves the out field null on a miss, so each optional field is set to ""
			// explicitly.
			if (!results[i].Result.TryGetValue("typ_aft", out searchMatch[i].af_type))
				searchMatch[i].af_type = "";

			if (!results[i].Result.TryGetValue("typ_bef", out searchMatch[i].bf_type))
				searchMatch[i].bf_type = "";

			if (!results[i].Result.TryGetValue("postcode", out searchMatch[i].postcode))
				searchMatch[i].postcode = "";

			if (!results[i].Result.TryGetValue("prefix", out searchMatch[i].prefix))
				searchMatch[i].prefix = "";

			if (!results[i].Result.TryGetValue("suffix", out searchMatch[i].suffix))
				searchMatch[i].suffix = "";

            // iOut entries are indexed in step with the kept parsings.
            if(iOut != null)
                iOut[i].sam = searchMatch[i];
        }
    }

    /// <summary>
    /// Copies the value under token into both records: the raw text as a UTF-8 pointer in search
    /// and the trimmed text in searchMatch. Parse tries city, city_a and city_b in that order and
    /// stops at the first key present; when none exists, search[i].city stays unset and the match
    /// city is "".
    /// </summary>
    private bool TrySetCity(gb_geocode_addr[] search, StreetAddressMatch[] searchMatch, List<AddressParser.Parsing> parses, int i, string token)
    {
        bool flag = parses[i].Result.ContainsKey(token);
        if (flag)
        {
            search[i].city = StringUtil.StringToHGlobalUTF8(parses[i].Result[token]);
            searchMatch[i].city = parses[i].Result[token].Trim();
        }
        return flag;
    }

	/// <summary>
	/// Marks parsing i as ignored in the diagnostics when they are collected and clears its match
	/// slot, leaving search[i] as it was, so readers of searchMatch must allow null entries.
	/// </summary>
	private static void ThrowOutThisCity(StreetAddressMatch[] searchMatch, List<ParsingInfo> iOut, int i)
	{
		if (iOut != null) NoteThatItsIgnored(searchMatch, iOut, i);
		searchMatch[i] = null;
	}

	/// <summary>
	/// Requires a non-null iOut with at least i+1 entries.
	/// </summary>
	private static void NoteThatItsIgnored(StreetAddressMatch[] searchMatch, List<ParsingInfo> iOut, int i)
	{
		iOut[i].ignored = true;
	}

	/// <summary>
	/// Stores the container name used for every file lookup, then checks the entry assembly's
	/// direct references for a type GCTools.SFI, matched case-insensitively. Finding it sets sfi,
	/// which makes GetDisplayName return null. Each reference is loaded to check it, and any
	/// exception during the scan is swallowed, leaving sfi false.
	/// </summary>
	public HmmGeocoder(string fname)
	{
		filename = fname;
		try
		{
			// Check if SFI is loaded:
			Assembly theEntryAssembly = Assembly.GetEntryAssembly();
			AssemblyName[] treferences = theEntryAssembly.GetReferencedAssemblies();
			foreach (AssemblyName reference in treferences)
			{
				// Get the method information record about this method and check its custom attribute:
				Assembly tassembly = Assembly.Load(reference);
				Type ttype = tassembly.GetType("GCTools.SFI", false, true);
				if (ttype != null)
				{
					sfi = true;
					break;
				}
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Built once with the Country current at that moment; later changes to Country do not rebuild
	/// it.
	/// </summary>
	private void LoadDDGC()
	{
		if (ddgc == null)
		{
			ddgc = new DrillDownGeoCoder(Country);
		}
	}

	/// <summary>
	/// For each top-level region in turn, searches the deepest region level for name and returns
	/// the first hit whose length equals the trimmed query's, which accepts a different case or
	/// spelling of the same length. Returns null when sfi is set or nothing matches, and leaves
	/// ddgc's selected region at the last one tried.
	/// </summary>
	private string GetDisplayName(string name)
	{
		if (sfi)
			return null;

		LoadDDGC();

		// Test for state level hits
		RegionSearchResult result = ddgc.GetRegions(0);
		foreach (RegionData region in result.Results)
		{
			ddgc.SetRegion(region);

			RegionSearchResult result3 = ddgc.GetRegions(ddgc.NumRegionLevels - 1, name.Trim());

			if (result3.Results.Length != 0 && result3.Results[0].Name.Length == name.Trim().Length)
			{
				return result3.Results[0].Name;
			}
		}
		return null;

	}

	/// <summary>
	/// Opens filename inside the container gbfsname if it exists there, otherwise fallbackFilename;
	/// the fallback is opened without an existence check.
	/// </summary>
	private GBFSStream OpenFileWithFallback(string gbfsname, string filename, string fallbackFilename)
	{
		return GBFSStream.Exists(gbfsname, filename)? new GBFSStream(gbfsname, filename) : new GBFSStream(gbfsname, fallbackFilename);
	}

	/// <summary>
	/// Double-checked locking: the outer test skips the lock once the parser is loaded, and the
	/// inner test stops two threads that both saw null from building it twice. For a Country value
	/// X, the lexicon is X_lexicon.gc.gbd if present, else lexicon.gc.gbd. Both streams are
	/// disposed once AddressParser's constructor returns, so all reading of them happens there.
	/// </summary>
	private void LoadParser()
	{
		if (parser == null)
		{
			lock (padlock)
			{
				if (parser == null)
				{

					// load country specific parser if it exists
					// else load the generic one

					string countryLexicon = Country.ToString() + "_lexicon" +".gc.gbd";
					string countryParser = Country.ToString() + "_parser" +".gc.gbd";

					using (Stream lexicon = OpenFileWithFallback(filename, countryLexicon, "lexicon.gc.gbd"))
					using (Stream parserstream = OpenFileWithFallback(filename, countryParser, "parser.gc.gbd"))
						parser = new AddressParser(lexicon, parserstream);
				}
			}
		}
	}

	// ITokenComparator
	public bool AreEqual(string category, string token1, string token2)
	{
        // category is not used. Two tokens are equal when the type-mapper graph links them,
        // directly or through other entries. A token absent from the file equals nothing, not even
        // itself. The graph is built on the first call.
        if (tmGraph == null)
            // not thread safe, but worst case is getting the graph twice
            tmGraph = new TypeMapperGraph(ReadAllTypeMapperLines());
        return tmGraph.AreConnected(token1, token2);
	}

    /// <summary>
    /// Both type maps are built together on first access of either.
    /// </summary>
    private Dictionary<string, string> LongToShort
    {
        get
        {
            if (lts == null)
                InitTypeMap();
            return lts;
        }
    }

    private Dictionary<string, string> ShortToLong
    {
        get
        {
            if (stl == null)
                InitTypeMap();
            return stl;
        }
    }

    /// <summary>A typemapper graph that supports the AreConnected operation.</summary>
    private class TypeMapperGraph
    {
        #region Nested type: Node

        /// <summary>
        /// ConnectedComponentId 0 means the node has not been visited yet; walks assign ids from 1.
        /// Neighbours holds names, which are looked up in _nodes during the walk.
        /// </summary>
        private class Node
        {
            public int ConnectedComponentId;
            public List<string> Neighbours = new List<string>();
        }

        #endregion

        /// <summary>
        /// Every name on either side of a link has an entry, because links are added in both
        /// directions.
        /// </summary>
        private readonly Dictionary<string, Node> _nodes;

        /// <summary>A graph that supports the is-connected-to operation.</summary>
        /// <param name="links">
        /// A collection of undirected graph links where each link is a pair of 
        /// names.
        /// </param>
        public TypeMapperGraph(IEnumerable<KeyValuePair<string, string>> links)
        {
            // Example: links av:avenida and avenida:avda put all three names in one component, so
            // AreConnected("av", "avda") is true even though no line pairs them.
            _nodes = new Dictionary<string, Node>();
            foreach (var link in links)
            {
                AddLink(link.Key, link.Value);
                AddLink(link.Value, link.Key);
            }
            WalkConnectedComponents();
        }

        /// <summary>Determines whether two names are connected.</summary>
        /// <returns>
        /// <c>True</c> if there is a path in the graph from <paramref name="name1"/> 
        /// to <paramref name="name2"/>; <c>false</c> otherwise.
        /// </returns>
        public bool AreConnected(string name1, string name2)
        {
            Node node1, node2;
            return
                _nodes.TryGetValue(name1, out node1) &&
                _nodes.TryGetValue(name2, out node2) &&
                node1.ConnectedComponentId == node2.ConnectedComponentId;
        }

        /// <summary>
        /// Appends to an existing node's list or creates a new node; duplicate lines add repeated
        /// neighbours, which the walk skips once they are labelled.
        /// </summary>
        private void AddLink(string from, string to)
        {
            Node node;
            if (_nodes.TryGetValue(from, out node))
            {
                node.Neighbours.Add(to);
                return;
            }

            // Weird bug possibly in old xxi compiler where seemingly
            // optimising this to an inline initialisation breaks.
            node = new Node();
            node.Neighbours = new List<string>();
            node.Neighbours.Add(to);
            node.ConnectedComponentId = 0;
            _nodes[from] = node;
        }

        /// <summary>
        /// Each unvisited node starts a new component with the next id, so ids run 1, 2, 3 in
        /// dictionary enumeration order. The walk changes node fields, not the dictionary, so it
        /// can run during enumeration.
        /// </summary>
        private void WalkConnectedComponents()
        {
            int nextConnectedComponentId = 1;
            foreach (var item in _nodes)
            {
                if (item.Value.ConnectedComponentId == 0)
                    WalkConnectedComponent(item.Value, nextConnectedComponentId++);
            }
        }

        /// <summary>
        /// Recursive depth-first walk, so the call depth can grow to the size of a component.
        /// Neighbours already carrying currentCCId are skipped, which stops the walk on cycles.
        /// </summary>
        private void WalkConnectedComponent(Node node, int currentCCId)
        {
            node.ConnectedComponentId = currentCCId;
            foreach (var nNode in node.Neighbours)
            {
                var neighbor = _nodes[nNode];
                if (neighbor.ConnectedComponentId != currentCCId)
                {
                    WalkConnectedComponent(neighbor, currentCCId);
                }
            }
        }
    }

    /// <summary>
    /// Finds abbrev in the second column and returns its first-column partner; unknown input comes
    /// back unchanged, so GetLong("x") is "x" when x is not in the file.
    /// </summary>
    public string GetLong(string abbrev)
    {
        if (ShortToLong.ContainsKey(abbrev))
        {
            return ShortToLong[abbrev];
        }
        else
        {
            return abbrev;
        }
    }

    /// <summary>
    /// Reverse of GetLong: maps a first-column value to its second-column partner and returns
    /// unknown input unchanged.
    /// </summary>
    public string GetAbbrev(string longT)
    {
        if (LongToShort.ContainsKey(longT))
        {
            return LongToShort[longT];
        }
        else
        {
            return longT;
        }
    }

    // basic reader yielding typemapper.gbd lines, without doing any comparison
    private IEnumerable<KeyValuePair<string, string>> ReadAllTypeMapperLines()
    {
        // As an iterator, this opens the file only when enumeration starts and closes it after the
        // last line. Each trimmed line is split on ':' and only the first two fields are used, so
        // "a:b:c" yields (a, b). A line without a colon, including an empty one, has no second
        // field and throws IndexOutOfRangeException.
        StreamReader sr = new StreamReader(OpenFileWithFallback(filename, Country.ToString() + "_typemapper" + ".gbd", "typemapper.gbd"));
        while (!sr.EndOfStream)
        {
            String[] mapping = sr.ReadLine().Trim().Split(':');
            yield return new KeyValuePair<string, string>(mapping[0], mapping[1]);
        }
        sr.Close();

    }

    /// <summary>
    /// Later lines overwrite earlier ones with the same key, so the last line sharing a left side
    /// decides GetAbbrev, and the last line sharing a right side decides GetLong.
    /// </summary>
    private void InitTypeMap()
    {
        stl = new Dictionary<string, string>();
        lts = new Dictionary<string, string>();
        foreach (var kvPair in ReadAllTypeMapperLines())
        {
            lts[kvPair.Key] = kvPair.Value;
            stl[kvPair.Value] = kvPair.Key;
        }
    }

    //state mapping
    Dictionary<string, string> ltsState;

    /// <summary>
    /// The state maps are built together by InitStateMap on first access of either.
    /// </summary>
    private Dictionary<string, string> LongToShortState
    {
        get
        {
            if (ltsState == null)
                InitStateMap();
            return ltsState;
        }
    }

    Dictionary<string, string> stlState;
    private Dictionary<string, string> ShortToLongState
    {
        get
        {
            if (stlState == null)
                InitStateMap();
            return stlState;
        }
    }

    /// <summary>
    /// Returns the first-column partner of abbrev from the state-mapper file, or abbrev itself when
    /// there is no entry or the file had no lines.
    /// </summary>
    public string GetLongState(string abbrev)
    {
        if (ShortToLongState.Count == 0)
            return abbrev;
        if (LongToShortState.Count == 0)
            return abbrev;

        if (ShortToLongState.ContainsKey(abbrev))
        {
            return ShortToLongState[abbrev];
        }
        else
        {
            //workaround BCN - Barcelona being city

            bool ok = LongToShortState.ContainsKey(abbrev);

            return abbrev;


        }
    }

    /// <summary>
    /// Returns the second-column partner of longT, or longT itself when there is no entry or the
    /// file had no lines.
    /// </summary>
    public string GetAbbrevState(string longT)
    {
        if (LongToShortState.Count == 0)
            return longT;

        if (ShortToLongState.Count == 0)
            return longT;

        if (LongToShortState.ContainsKey(longT))
        {
            return LongToShortState[longT];
        }
        else
        {
            //workaround BCN - Barcelona being city


            bool ok = ShortToLongState.ContainsKey(longT);

            return longT;


        }
    }

    /// <summary>
    /// Unlike the type map, this reads the whole file eagerly and fills both directions at once.
    /// Lines use the same left:right format, and later duplicates win.
    /// </summary>
    private void InitStateMap()
    {

        StreamReader sr = new StreamReader(OpenFileWithFallback(filename, Country.ToString() + "_statemapper" + ".gbd", "statemapper.gbd"));
        stlState = new Dictionary<string, string>();
        ltsState = new Dictionary<string, string>();
        while (!sr.EndOfStream)
        {
            String[] mapping = sr.ReadLine().Trim().Split(':');
            ltsState[mapping[0]] = mapping[1];
            stlState[mapping[1]] = mapping[0];
        }
        sr.Close();
    }
}

namespace BrazilGCTools
{
	using System.Collections.Generic;
	using System.Text;
	using System.Globalization;
	using System.Security.Cryptography;
	using System.Text.RegularExpressions;

    /// <summary>
    /// Text helpers for the geocoder: accent-folded comparison, template expansion, and conversion
    /// between strings and NUL-terminated UTF-8 buffers in unmanaged memory.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// Compares after lowercasing and accent removal, so "Brasília" equals "BRASILIA".
        /// </summary>
        public static bool NormalizedEqual(string a, string b)
        {
            return Normalize(a) == Normalize(b);
        }

        public static bool NormalizedContains(string needle, string haystack)
        {
            return Normalize(haystack).IndexOf(Normalize(needle)) >= 0;
        }

        /// <summary>
        /// Null or empty input comes back unchanged, because ReplaceAccentedChars returns early for
        /// it.
        /// </summary>
        public static string Normalize(string str)
        {
            ReplaceAccentedChars(ref str);
            return str;
        }

        /// <summary>
        /// Appends each inner exception's message and stack trace after the outer one, recursing
        /// until InnerException is null.
        /// </summary>
        public static string PrintException(Exception e)
        {
            if (e == null)
                return "";
            return e.Message + " Stacktrace: " + e.StackTrace + PrintException(e.InnerException);
        }

        /// <summary>
        /// This method removes the accent from characters so that "ü" becomes "u",
        /// but it maintains the original length. The way it works is quite shocking
        /// and not even always correct but at the moment it is the best we've got.
        /// </summary>
        /// <param name="stIn"></param>
        /// <returns></returns>
        public static string RemoveAccent(string stIn)
        {
            // score counts the characters of the original string consumed so far.
            int score = 0;
            // Decompose the accented characters into ascii equivalent plus
            // other (non-base) unicode characters.
            string decomposed = stIn.Normalize(NormalizationForm.FormD);

            // Step through the decomposed string and skip any non-base unicode
            // characters. Append the rest to the StringBuilder making sure
            // to also advance score.
            StringBuilder b = new StringBuilder();

            // Example: "ção" decomposes to c, U+0327, a, U+0303, o. The two combining marks are
            // NonSpacingMark and are skipped, giving "cao" with score 3. The loop ends once score
            // reaches the input length, so the output never has more base characters than the
            // input has characters.
            for (int iDecomposed = 0;
                            iDecomposed < decomposed.Length 
                            && score < stIn.Length;
                            iDecomposed++)
            {
                UnicodeCategory category =
                    CharUnicodeInfo.GetUnicodeCategory(decomposed[iDecomposed]);

                // Characters in U+3040–U+30FF are copied from the original string at position
                // score rather than from the decomposed one.
                if (decomposed[iDecomposed] >= 0x3040 &&
                    decomposed[iDecomposed] <= 0x30ff)
                {
                    // japanese katakana and hiragana shouldn't be accent-stripped
                    b.Append(stIn[score]);
                    score++;
                }
                else
                    switch (category)
                    {
                        case UnicodeCategory.NonSpacingMark:
                            continue;

                        // Format characters, such as zero-width joiners, are dropped too.
                        case UnicodeCategory.Format:
                            continue;
                        default:
                            b.Append(decomposed[iDecomposed]);
                            score++;
                            break;
                    }
            }
            // Normalize() with no argument recomposes the result to Form C.
            return b.ToString().Normalize();
        }
        
		/// <summary>
        /// Replaces accented chars at this place in an equivalent ASCII char.
        /// </summary>
        /// <param name="input">string to be changed</param>
        public static void ReplaceAccentedChars(ref string input)
        {
            // ToLower without arguments uses the current culture.
            if (string.IsNullOrEmpty(input)) return;

            input = input.ToLower();
            input = RemoveAccent(input);

            // This is only here because the unicode method doesn't handle these
            input = input.Replace("ø", "o");
            input = input.Replace("ł", "l");
            input = input.Replace("ʿ", "'");
        }

        /// <summary>
        /// Substitutes the non "|something|" chars
        /// </summary>
        public static string Substitute(string input)
        {
            // Splits on '|' and drops empty pieces. The first piece starting with '$' is dropped,
            // later ones are put back between pipes, and all other pieces are copied as they are.
            // Example: "a|$x#|b" gives "ab".
            string[] original = input.Split("|".ToCharArray());
            StringBuilder newStr = new StringBuilder();

            bool beingReplaced = false;
            foreach (string item in original)
            {
                if (item.Length > 0)
                {
                    if (item[0] == '$')
                    {
                        // start/end of photo
                        if (!beingReplaced)
                            beingReplaced = true;
                        else
                            newStr.Append("|" + item + "|");
                    }
                    else
                    {
                        newStr.Append(item);
                    }
                }
            }

            return newStr.ToString();
        }

        /// <summary>
        /// Expands the template once for a single number, so "x|$#|" with 4 gives "x4".
        /// </summary>
        public static string Substitute(string input, int num)
        {
            return Substitute(input, num, num, false);
        }

        /// <summary>
        /// The first '$' piece is expanded once per number from start to end inclusive, with '#'
        /// replaced by the number and '$' removed; startIsLargerThanEnd counts down instead.
        /// Example: "Floor |$#,| end" with 1 to 3 gives "Floor 1,2,3, end". If start exceeds end
        /// without that flag, the template emits nothing.
        /// </summary>
        public static string Substitute(string input, int start, int end, bool startIsLargerThanEnd)
        {
            string[] original = input.Split("|".ToCharArray());
            StringBuilder newStr = new StringBuilder();

            bool beingReplaced = false;
            foreach (string item in original)
            {
                if (item.Length > 0)
                {
                    if (item[0] == '$')
                    {
                        // start/end of photo
                        if (!beingReplaced)
                        {
                            beingReplaced = true;

                            if (startIsLargerThanEnd)
                                for (int i = start; i >= end; i--)
                                {
                                    newStr.Append(item.Replace("#", i.ToString()).Replace("$", ""));
                                }
                            else
                                for (int i = start; i <= end; i++)
                                {
                                    newStr.Append(item.Replace("#", i.ToString()).Replace("$", ""));
                                }
                        }
                        else
                            newStr.Append("|" + item + "|");
                    }
                    else
                    {
                        newStr.Append(item);
                    }
                }
            }

            return newStr.ToString();
        }

        /// <summary>
        /// The first '$' piece is expanded once per non-null element of array, with each element's
        /// ToString in place of '#'; an empty array removes the template.
        /// </summary>
        public static string Substitute(string input, object[] array)
        {
            string[] original = input.Split("|".ToCharArray());
            StringBuilder newStr = new StringBuilder();

            bool beingReplaced = false;
            foreach (string item in original)
            {
                if (item.Length > 0)
                {
                    if (item[0] == '$')
                    {
                        // start/end of photo
                        if (!beingReplaced)
                        {
                            beingReplaced = true;

                            foreach (object o in array)
                            {
                                if (o == null) continue;
                                newStr.Append(item.Replace("#", o.ToString()).Replace("$", ""));
                            }
                        }
                        else
                            newStr.Append("|" + item + "|");
                    }
                    else
                    {
                        newStr.Append(item);
                    }
                }
            }

            return newStr.ToString();
        }

        /// <summary>
        /// Raises the last character by one code unit: "abc" gives "abd", so every string starting
        /// with "abc" sorts at or after "abc" and before "abd" in ordinal order. Empty input gives
        /// "".
        /// </summary>
        public static string LexicalIncrement(string input)
        {
            if (input.Length < 1) return "";

            char lastChar = input[input.Length-1];
            lastChar++;
            char[] chars = input.ToCharArray();
            chars[input.Length-1] = lastChar;
            string ret = new string(chars);

            return ret;
        }

        /// <summary>
        /// Doubles each single quote, so d'oeste becomes d''oeste, as a quoted SQL literal
        /// requires.
        /// </summary>
        public static string EscapeSql(string input)
        {
            return input.Replace("\'", "\'\'");
        }

		/// <summary>
		/// Calls whenFoundIndex with the index of each non-overlapping match from left to right and
		/// stops early when it returns false. Example: needle "aa" in "aaaa" gives 0 and 2.
		/// </summary>
		public static void ForEachOccurence(string needle, string haystack, Function<bool, int> whenFoundIndex)
		{
			int position = 0;
			while (position < haystack.Length)
			{
			    int index = haystack.IndexOf(needle, position);
				if (index < 0) return;
				if (!whenFoundIndex(index)) return; // optional interrupt mechanism
				position = index + needle.Length;
			}
		}

		/// <summary>
		/// Allocates byteCount+1 bytes with AllocHGlobal and copies the UTF-8 bytes plus a 0
		/// terminator; length excludes the terminator. Example: "são" is 4 bytes, so 5 are
		/// allocated and length is 4. The caller owns the block, which Marshal.FreeHGlobal
		/// releases; null gives IntPtr.Zero and 0.
		/// </summary>
		public static System.IntPtr StringToHGlobalUTF8(string s, out int length)
		{
			if (s == null)
			{
				length = 0;
				return System.IntPtr.Zero;
			}
			else
			{
				// null terminated byte
				int byteCount = System.Text.Encoding.UTF8.GetByteCount(s);
				byte[] bytes = new byte[byteCount + 1];
				System.Text.Encoding.UTF8.GetBytes(s,0, s.Length, bytes, 0);
				bytes[byteCount] = 0;

				System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(byteCount + 1);

				System.Runtime.InteropServices.Marshal.Copy(bytes, 0, ptr, byteCount + 1);

				length = byteCount;

				return ptr;
			}
		}

		public static System.IntPtr StringToHGlobalUTF8(string s)
		{
			int dummy = 0;
			return StringToHGlobalUTF8(s, out dummy);
		}

		/// <summary>
		/// Counts bytes up to, but not including, the first 0, stepping the pointer with 32- or
		/// 64-bit arithmetic to match the process.
		/// </summary>
		private static int StringLengthBytes(System.IntPtr p)
		{
			int len = 0;
			while (System.Runtime.InteropServices.Marshal.ReadByte(p) != 0)
			{
				++len;
				if (System.IntPtr.Size == 4)
					p = new System.IntPtr(p.ToInt32() + 1);
				else
					p = new System.IntPtr(p.ToInt64() + 1);
			}
			return len;	
		}

		/// <summary>
		/// A zero pointer gives "" without reading memory.
		/// </summary>
		public static string UTF8PtrToString(System.IntPtr ptr)
		{
			if (ptr == System.IntPtr.Zero)
				return "";

			int len = StringLengthBytes(ptr);

			return UTF8PtrToString(ptr, len);
		}

		/// <summary>
		/// Decodes exactly len bytes; a null pointer or zero length gives "".
		/// </summary>
		public static string UTF8PtrToString(System.IntPtr ptr, int len)
		{
			if (ptr == System.IntPtr.Zero || len == 0)
				return "";

			byte[] bytes = new byte[len];
			System.Runtime.InteropServices.Marshal.Copy(ptr, bytes, 0, len);

			return System.Text.Encoding.UTF8.GetString(bytes, 0, len);
		}

		/// <summary>
		/// Reads one NUL-terminated string and sets next just past its terminator, so repeated
		/// calls walk strings packed back to back, such as the "\0"-joined subregions that Parse
		/// writes. Example: bytes "ab\0cd\0" give "ab" with next at 'c'. A zero pointer returns ""
		/// and leaves next zero.
		/// </summary>
		public static string UTF8PtrToStringAdvance(System.IntPtr p, out System.IntPtr next)
		{
			if (p == System.IntPtr.Zero)
			{
				next = p;
				return "";
			}

			int len = StringLengthBytes(p);

			next = new System.IntPtr(p.ToInt64() + len + 1);

			return UTF8PtrToString(p, len);
		}

		public static string GBStringToString(System.IntPtr ptr)
		{
			if (ptr == System.IntPtr.Zero)
				return "";

			return UTF8PtrToString(ptr);
		}

		public static string GBStringToString(System.IntPtr ptr, int len)
		{
			if (ptr == System.IntPtr.Zero)
				return "";

			return UTF8PtrToString(ptr, len);
		}

		public static bool Contains(string haystack, string needle)
		{
			return haystack.IndexOf(needle) >= 0;
		}

        /// <summary>
        /// Hashes the bytes with MD5 and writes each hash byte as two letters from 'A' to 'P', low
        /// nibble first: byte 0x3C becomes "MD". The 16-byte hash therefore gives 32 letters.
        /// </summary>
        public static string GetMD5String(byte[] bytes)
        {
            MD5 md5 = MD5.Create();
            byte[] hashBytes = md5.ComputeHash(bytes);

            StringBuilder sb = new StringBuilder();
            foreach (byte i in hashBytes)
            {
                sb.Append((char)('A' + (i & 0x0F)));
                sb.Append((char)('A' + ((i >> 4) & 0x0F)));
            }

            return sb.ToString();
        }

        public static IEnumerable<string> CoalesceRegions(IList<string> subregions)
        {
            // Coalesce repeated subregions, e.g. "Basel Stadt|Basel Stadt"
            // At the same time, remove empty subregions
            string prevSubregion = null;
            // Empty entries are skipped without updating prevSubregion, so duplicates separated by
            // empties still collapse. A non-empty last entry is always yielded even when it
            // repeats: ["A","","A","B","B"] gives A, B, B.
            for (int iSubregion = 0; iSubregion < subregions.Count; iSubregion++)
            {
                var currSubregion = subregions[iSubregion];

                //ignore empty
                if (string.IsNullOrEmpty(currSubregion))
                    continue;

                //unique and never remove last one
                if (currSubregion != prevSubregion || iSubregion == subregions.Count - 1)
                {
                    prevSubregion = currSubregion;
                    yield return currSubregion;
                }
            }
        }
    }
}

namespace Zennetia.GeoBase
{

    /// <summary>
    /// Pairs per-item results with error messages at matching indexes; Errors stays null when no
    /// item failed.
    /// </summary>
    public class BulkResponse<TResponse>
    {
        public TResponse[] Responses { get; private set; }
        public string[] Errors { get; private set; }

        internal BulkResponse(TResponse[] responses, string[] errors)
        {
            Responses = responses;
            Errors = errors;
        }

        /// <summary>
        /// Runs operation on each input in order. With abortOnErrors, the first exception
        /// propagates unchanged and nothing is returned. Otherwise its message is stored at the
        /// same index, the response slot keeps default(TResponse), and later inputs still run.
        /// Example: if the second of three throws, Responses is [r0, default, r2] and Errors is
        /// [null, message, null].
        /// </summary>
        internal static BulkResponse<TResponse> From<TInput>(TInput[] inputs,
                                                             Func<TInput, TResponse> operation, bool abortOnErrors)
        {
            var iMax = inputs.Length;
            var responses = new TResponse[iMax];
            string[] errors = null;
            for (var iInput = 0; iInput < iMax; iInput++)
            {
                try
                {
                    responses[iInput] = operation(inputs[iInput]);
                }
                catch (Exception e)
                {
                    if (abortOnErrors) throw;
                    // lazily initialise error array
                    if (errors == null) errors = new string[iMax];
                    errors[iInput] = e.Message;
                }
            }

            return new BulkResponse<TResponse>(responses, errors);
        }

        /// <summary>
        /// Converts every result, including those whose errorInfo is set, so a failed entry can
        /// still carry a converted value next to its error message.
        /// </summary>
        internal static BulkResponse<TResponse> From(Zennetia.GeoBase.JSON.JSONResponse[] jsonResponses,
                                                     Func<object, TResponse> converter)
        {
            var iMax = jsonResponses.Length;
            var responses = new TResponse[iMax];
            string[] errors = null;
            for (var iResponse = 0; iResponse < iMax; iResponse++)
            {
                var jsonResponse = jsonResponses[iResponse];
                responses[iResponse] = converter(jsonResponse.result);
                if (jsonResponse.errorInfo == null) continue;
                if (errors == null) errors = new string[iMax];
                errors[iResponse] = jsonResponse.errorInfo.Message;
            }
            return new BulkResponse<TResponse>(responses, errors);
        }
    }

    /// <summary>
    /// Keeps its own double latitude and longitude beside a LatLon. Lat and Lon read the doubles,
    /// and their setters write both copies so the two stay in step.
    /// </summary>
    internal class HighPrecisionLatLon : IEquatable<HighPrecisionLatLon>
    {
        private LatLon _latLon;

        public HighPrecisionLatLon(double lat, double lon)
        {
            _latLon = new LatLon(lat, lon);
            _lat = lat;
            _lon = lon;
        }

        public HighPrecisionLatLon(LatLon value)
        {
            _latLon = value;
            _lat = value.Lat;
            _lon = value.Lon;
        }

        public HighPrecisionLatLon(HighPrecisionLatLon wrapped)
        {
            _lat = wrapped.Lat;
            _lon = wrapped.Lon;
            _latLon = new LatLon(wrapped.LatLon);
        }

        /// <summary>
        /// Leaves _latLon at its default and both doubles at 0.
        /// </summary>
        public HighPrecisionLatLon()
        {
        }

        public LatLon LatLon
        {
            get
            {
                return _latLon;
            }
            private set
            {
                _latLon = value;
            }
        }

        public bool IsValid
        {
            get { return LatLon.IsValid; }
        }

        /// <summary>
        /// Equal only when both doubles and the wrapped LatLon all compare equal.
        /// </summary>
        public bool Equals(HighPrecisionLatLon other)
        {
            if (Lat.Equals(other.Lat))
                if (Lon.Equals(other.Lon))
                    if (LatLon.Equals(other.LatLon))
                        return true;

            return false;
        }

        /// <summary>
        /// Same as Equals except that the wrapped values are compared with LatLon.EqualsNoZ.
        /// </summary>
        public bool EqualsNoZ(HighPrecisionLatLon other)
        {
            if (Lat.Equals(other.Lat))
                if (Lon.Equals(other.Lon))
                    if(LatLon.EqualsNoZ(other.LatLon))
                        return true;

            return false;
        }

        /// <summary>
        /// null and objects of other types compare unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is HighPrecisionLatLon && Equals((HighPrecisionLatLon)obj);
        }

        /// <summary>
        /// Combines the same three values that Equals compares, using 397 as the multiplier;
        /// unchecked lets the products wrap.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = LatLon.GetHashCode();
                result = (result * 397) ^ Lat.GetHashCode();
                result = (result * 397) ^ Lon.GetHashCode();
                return result;
            }
        }

        private double _lat;
        private double _lon;
        public double Lat
        {
            get
            {
                return _lat;
            }
            set
            {
                _lat = value;
                _latLon.Lat = value;
            }
        }

        public double Lon
        {
            get
            {
                return _lon;
            }
            set
            {
                _lon = value;
                _latLon.Lon = value;
            }
        }
    }


    /// <summary>
    /// LegacyZoomLevels has 20 ascending entries, and GeoStreamPreferredZoomLevels holds the 18
    /// powers of two from 1 to 131072.
    /// </summary>
    [Internal.Unobfuscated]
    static class MappingConstants
    {
        [Internal.Unobfuscated]
        internal const int LegacyTileSize = 300;

        [Internal.Unobfuscated]
        internal static readonly int[] LegacyZoomLevels =
            new[] { 1, 2, 4, 8, 16, 32, 64, 128, 192, 256, 384, 512, 1024, 2048, 4096, 8192, 16384, 32768, 75536, 124688 };

        [Internal.Unobfuscated]
        internal static readonly int[] GeoStreamPreferredZoomLevels =
            new[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048, 4096, 8192, 16384, 32768, 65536, 131072 };
    }

    internal class ObjectSerializer
    {
        /// <summary>
        /// Writes obj as standard JSON, tagging the formatter with this assembly's version; a null
        /// or unwritable stream throws SerializationException before anything is written.
        /// </summary>
        public static void Serialize(Stream outputStream, object obj)
        {
            if (outputStream == null || outputStream.CanWrite == false)
                throw new SerializationException("Stream is null or cannot be written to");

            var serializer = new Internal.InternalJSONFormatter();
            serializer.ClientVersion = Assembly.GetExecutingAssembly().GetName().Version;
            serializer.Serialize(outputStream, obj, Internal.InternalJSONFormatter.JSONFormat.StandardJSON);
        }

        /// <summary>
        /// Reads one object and casts it to T; since null is not an instance of T, a null result
        /// also throws SerializationException.
        /// </summary>
        public static T Deserialize<T>(Stream inputStream)
        {
            if (inputStream == null || inputStream.CanRead == false)
                throw new SerializationException("Stream is null or cannot be read from");
            var serializer = new Internal.InternalJSONFormatter();
            var obj = serializer.Deserialize(inputStream);

            if (obj is T == false)
                throw new SerializationException("Stream did not contain an object of the correct type.");

            return (T)obj;
        }
    }
}
// ReSharper restore SuggestUseVarKeywordEverywhere
// ReSharper restore SuggestUseVarKeywordEvident
