using System;
using System.Collections.Generic;
using System.IO;

namespace Zennetia.GeoBase.GeoCoding
{
	/// <summary>
	/// The statistical address parser of the HMM geocoder: a lexicon that tokenizes the address
	/// and a parser model that labels the tokens (num, basename, city, state, postcode...).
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

		readonly Stream _parserStream;

		public AddressParser(Stream lexicon, Stream parser)
		{
			Tokeniser = new LexiconTokenizer(lexicon);
			_parserStream = parser;
		}

		/// <summary>The lexicon tokenizer; AcceptAmount bounds the parsings used.</summary>
		public LexiconTokenizer Tokeniser { get; private set; }

		public uint GetToken(string tok, out string val)
		{
			return Tokeniser.GetToken(tok, out val);
		}

		/// <summary>The parsings of the address, best first; iOut, when given, gets one entry per parsing.</summary>
		public List<Parsing> Parse(string address, List<ParsingInfo> iOut)
		{
			throw new NotImplementedException("issue 9");
		}
	}
}
