using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Zennetia.GeoBase.GeoCoding
{
	/// <summary>
	/// The address parser of the HMM geocoder: a lexicon that classes the words of the address,
	/// and the labels the parser gives them (num, basename, city, state, postcode...).
	/// </summary>
	internal class AddressParser
	{
		/// <summary>A labelling of the whole address: each label's text.</summary>
		internal class Parsing
		{
			public Dictionary<string, string> Result = new Dictionary<string, string>();
		}

		/// <summary>A span of the address text.</summary>
		internal class Substring
		{
		}

		/// <summary>The labels a lexicon word class may name itself (a "typ_aft" class labels its words typ_aft).</summary>
		static readonly Regex __labels = new Regex("^(num|num_bef|num_aft|prefix|typ_bef|basename|typ_aft|suffix|city|city_a|city_b|state|postcode|subregion[0-9]+)$");

		/// <summary>
		/// The parser model is not read: the plain parse labels the words by their lexicon class
		/// and their place in the address.
		/// </summary>
		public AddressParser(Stream lexicon, Stream parser)
		{
			Tokeniser = new LexiconTokenizer(lexicon);
		}

		/// <summary>The lexicon tokenizer; AcceptAmount bounds the parsings used.</summary>
		public LexiconTokenizer Tokeniser { get; private set; }

		public uint GetToken(string tok, out string val)
		{
			return Tokeniser.GetToken(tok, out val);
		}

		/// <summary>
		/// The parsings of the address, best first; iOut, when given, gets one entry per parsing.
		/// The plain parse gives one, "[number] street, city, state [postcode]": a word whose lexicon
		/// class is a label takes it; a number first is the house number, a later one the postcode;
		/// other words are the street's base name until a type or suffix after it or the first
		/// comma, then the city, and after a second comma the state. Words of one label are joined
		/// by spaces.
		/// </summary>
		public List<Parsing> Parse(string address, List<ParsingInfo> iOut)
		{
			var parsing = new Parsing();
			bool streetEnded = false;
			string[] groups = (address ?? string.Empty).Split(',');
			for (int group = 0; group < groups.Length; group++)
			{
				streetEnded |= group > 0 && parsing.Result.Count > 0;
				foreach (string word in groups[group].Split(new[] { ' ', '.', '\t' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string value;
					string wordClass = Tokeniser.GetTokenString(Tokeniser.GetToken(word, out value)) ?? string.Empty;
					string label;
					if (wordClass == "num" || wordClass == "bnum")
						label = parsing.Result.Count == 0 ? "num" : "postcode";
					else if (__labels.IsMatch(wordClass))
						label = wordClass;
					else
						label = !streetEnded ? "basename" : group < 2 ? "city" : "state";
					if (value.Length == 0)
						continue;
					string sofar;
					parsing.Result[label] = parsing.Result.TryGetValue(label, out sofar) ? sofar + " " + value : value;
					streetEnded |= parsing.Result.ContainsKey("basename") && (label == "typ_aft" || label == "suffix");
				}
			}

			var parsings = new List<Parsing>();
			if (parsing.Result.Count > 0)
				parsings.Add(parsing);
			if (iOut != null)
				foreach (Parsing found in parsings)
					iOut.Add(new ParsingInfo());
			return parsings;
		}
	}
}
