/*
 * Loads a binary lexicon from a stream (token names, regex rules and lexicon words, each tied to a
 * token id, plus optional settings) and labels address text with those ids. GetToken labels one
 * string by trying super regexes, an exact lexicon lookup, user regexes and built-in default
 * regexes, in that order. Tokenize walks an address from left to right and tries ever longer spans
 * from the current position. It pushes each accepted span onto a shared list, recurses on the rest
 * and pops the span again, so the callback sees every complete labelling. Id 0 is "EOL", so stored
 * ids are shifted by one on load and on save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Zennetia.GeoBase.GeoCoding
{
	public class LexiconTokenizer
	{
		/// <summary>
		/// Searched with Array.BinarySearch under invariant-culture ordering, so the stream must
		/// already hold the words sorted that way; they are read in file order and not sorted here.
		/// </summary>
		private string[] Lexicon;
		private uint[] LexiconTokens;
		private const int TakeFirstDirective = 0;
		public static readonly byte[] c_MagicHeader = new byte[] { 0x4c, 0x65, 0x78, 0x69, 0x63, 0x6f, 0x6e, 0x20 };

		private List<string> Tokens = new List<string>();
		/// <summary>
		/// Within each list the first match wins. SuperRegexes are tried before the lexicon,
		/// Regexes after it, and DefaultRegexes last.
		/// </summary>
		private List<KeyValuePair<Regex, uint>> Regexes = new List<KeyValuePair<Regex, uint>>();
		private List<KeyValuePair<Regex, uint>> DefaultRegexes = new List<KeyValuePair<Regex, uint>>();
		private List<KeyValuePair<Regex, uint>> SuperRegexes = new List<KeyValuePair<Regex, uint>>();

		private bool splitByChars = false;
		private static char[] splitChars = new[] { ' ', ',', '\'', '.' };
		private static char[] trimChars = new[] { ' ', ',', '.' };

		public static char[] SplitChars
		{
			get { return splitChars; } set { splitChars = value; }
		}
		public static char[] TrimChars
		{
			get { return trimChars; } set { trimChars = value; }
		}
		public bool SplitByChars
		{
			get { return splitByChars; } set { splitByChars = value; }
		}
		private int m_acceptAmount = 3;
		public int AcceptAmount
		{
			get
			{
				return m_acceptAmount;
			}

			set
			{
				m_acceptAmount = value;
			}
		}
		private bool m_totalRecall;
		public bool TotalRecall
		{
			get
			{
				return m_totalRecall;
			}

			set
			{
				m_totalRecall = value;
			}
		}

		public int NumTokens
		{
			get { return Tokens.Count; }
		}
		public void ResetAllRegexes()
		{
			SuperRegexes.Clear();
			Regexes.Clear();
			ResetDefaultRegexes();
		}
		/// <summary>
		/// Order matters because the first match wins. "12" becomes num before any bnum pattern,
		/// "12n4" matches the second pattern as bnum, "main" becomes alpha, and anything else
		/// without a comma falls to alphanum. Names are stored lower-cased and reused, so calling
		/// this again adds no tokens.
		/// </summary>
		public void ResetDefaultRegexes()
		{
			DefaultRegexes.Clear();
			DefaultRegexes.Add(new KeyValuePair<Regex, uint>(
				new Regex(@"^[0-9]+$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
				GetOrCreateTokenNumber("NUM")));

			DefaultRegexes.Add(new KeyValuePair<Regex, uint>(
				new Regex(@"^\d+[NSEW-]\d+$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
				GetOrCreateTokenNumber("BNUM")));

			DefaultRegexes.Add(new KeyValuePair<Regex, uint>(
				new Regex(@"^\S\d+$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
				GetOrCreateTokenNumber("BNUM")));

			DefaultRegexes.Add(new KeyValuePair<Regex, uint>(
				new Regex(@"^[NSEW]\d+[NSEW]\d+$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
				GetOrCreateTokenNumber("BNUM")));

			DefaultRegexes.Add(new KeyValuePair<Regex, uint>(
				new Regex(@"^[NSEW]\d+$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
				GetOrCreateTokenNumber("BNUM")));

			DefaultRegexes.Add(new KeyValuePair<Regex, uint>(
				new Regex(@"^\d+[EW]$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
				GetOrCreateTokenNumber("BNUM")));

			DefaultRegexes.Add(new KeyValuePair<Regex, uint>(
				new Regex(@"^[a-z\s'\-\.]+$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
				GetOrCreateTokenNumber("ALPHA")));

			DefaultRegexes.Add(new KeyValuePair<Regex, uint>(
				new Regex(@"^[^,]+$", RegexOptions.IgnoreCase | RegexOptions.Compiled),
				GetOrCreateTokenNumber("ALPHANUM")));
		}

		public string GetTokenString(uint tokenId)
		{
			if (tokenId >= Tokens.Count)
				return null;

			return Tokens[(int)tokenId];
		}
		public int GetTokenNumber(string tokenName)
		{
			return Tokens.IndexOf(tokenName);
		}

		/// <summary>
		/// The stream must support Length and Seek. If DeserializeNew finds no header it returns
		/// false, and DeserializeOld rereads the stream from its start; by then "EOL" is already at
		/// index 0.
		/// </summary>
		public LexiconTokenizer(Stream lexiconData)
		{
			var res = DeserializeNew(lexiconData);

			if (!res)
			{
				DeserializeOld(lexiconData);
			}
		}
		/// <summary>
		/// Layout without the header: the same as in DeserializeNew, except that token ids are
		/// single bytes rather than UInt32 values and a super regex count above 65000 ends reading.
		/// </summary>
		private void DeserializeOld(Stream lexiconData)
		{
			lexiconData.Seek(0, SeekOrigin.Begin);
			var bytes = new byte[lexiconData.Length];
			lexiconData.Read(bytes, 0, (int)lexiconData.Length);
			MemoryStream ms = new MemoryStream(bytes);

			ExBinaryReader er = new ExBinaryReader(ms);

			try
			{
				uint tokenCount = er.ReadUInt32();
				for (int n = 0; n < tokenCount; n++)
					Tokens.Add(er.ReadString());

				uint regexCount = er.ReadUInt32();
				for (int n = 0; n < regexCount; n++)
				{
					string str = string.Format(@"{0}", er.ReadString());
					uint num2 = (uint)er.ReadByte() + 1;
					Regexes.Add(new KeyValuePair<Regex, uint>(new Regex(str, RegexOptions.IgnoreCase | (IntPtr.Size == 4 ? RegexOptions.Compiled : RegexOptions.None)), num2));
				}
				uint lexiconCount = er.ReadUInt32();
				Lexicon = new string[lexiconCount];
				LexiconTokens = new uint[lexiconCount];
				for (int m = 0; m < lexiconCount; m++)
				{
					Lexicon[m] = er.ReadString();
					LexiconTokens[m] = ((uint)er.ReadByte()) + 1;
				}
				if (er.BaseStream.Position < er.BaseStream.Length)
				{
					splitByChars = er.ReadBoolean();
				}
				if (er.BaseStream.Position < er.BaseStream.Length)
				{
					var superregexCound = er.ReadUInt32();
					// Returning here skips AcceptAmount and TotalRecall, which keep their
					// defaults; the finally block still builds the default regexes.
					if (superregexCound > 65000)
					{
						return;
					}
					for (int n = 0; n < superregexCound; n++)
					{
						string str = string.Format(@"{0}", er.ReadString());
						uint num2 = (uint)er.ReadByte() + 1;
						string temp = str;
						if (SuperRegexes.Exists(entry => entry.Key.ToString() == temp))
						{
							continue;
						}
						SuperRegexes.Add(new KeyValuePair<Regex, uint>(new Regex(str, IntPtr.Size == 4 ? RegexOptions.Compiled : RegexOptions.None), num2));
					}
				}
				if (er.BaseStream.Position < er.BaseStream.Length)
				{
					AcceptAmount = er.ReadInt32();
				}
				if (er.BaseStream.Position < er.BaseStream.Length)
				{
					TotalRecall = er.ReadInt32() == 1;
				}
			}
			finally
			{
				ms.Dispose();
				ResetDefaultRegexes();
			}
		}
		/// <summary>
		/// Reads from the stream's current position and returns false, reading nothing further,
		/// when the first bytes differ from c_MagicHeader. Fields after the lexicon are optional
		/// and are read only while bytes remain, in this order: split flag, super regexes,
		/// AcceptAmount, TotalRecall.
		/// </summary>
		private bool DeserializeNew(Stream lexiconData)
		{
			var bytes = new byte[lexiconData.Length];
			lexiconData.Read(bytes, 0, (int)lexiconData.Length);

			// Added before the header check so that index 0 is "EOL" on the fallback path as well.
			Tokens.Add("EOL");
			MemoryStream ms = new MemoryStream(bytes);

			ExBinaryReader er = new ExBinaryReader(ms);

			var headerBytes = er.ReadBytes(c_MagicHeader.Length);
			for (int n = 0; n < headerBytes.Length; n++)
			{
				if (headerBytes[n] != c_MagicHeader[n])
				{
					return false;
				}
			}

			uint tokenCount = er.ReadUInt32();
			for (int n = 0; n < tokenCount; n++)
				Tokens.Add(er.ReadString());

			uint regexCount = er.ReadUInt32();
			for (int n = 0; n < regexCount; n++)
			{
				string str = string.Format(@"{0}", er.ReadString());
				uint num2 = er.ReadUInt32() + 1;
				Regexes.Add(new KeyValuePair<Regex, uint>(new Regex(str, RegexOptions.IgnoreCase | (IntPtr.Size == 4 ? RegexOptions.Compiled : RegexOptions.None)), num2));
			}
			uint lexiconCount = er.ReadUInt32();
			Lexicon = new string[lexiconCount];
			LexiconTokens = new uint[lexiconCount];
			for (int n = 0; n < lexiconCount; n++)
			{
				Lexicon[n] = er.ReadString();
				LexiconTokens[n] = er.ReadUInt32() + 1;
			}
			if (er.BaseStream.Position < er.BaseStream.Length)
			{
				splitByChars = er.ReadBoolean();
			}
			if (er.BaseStream.Position < er.BaseStream.Length)
			{
				var superregexCound = er.ReadUInt32();
				for (int n = 0; n < superregexCound; n++)
				{
					string str = string.Format(@"{0}", er.ReadString());
					uint num2 = er.ReadUInt32() + 1;
					string temp = str;
					if (SuperRegexes.Exists(entry => entry.Key.ToString() == temp))
					{
						continue;
					}
					SuperRegexes.Add(new KeyValuePair<Regex, uint>(new Regex(str, IntPtr.Size == 4 ? RegexOptions.Compiled : RegexOptions.None), num2));
				}
			}
			if (er.BaseStream.Position < er.BaseStream.Length)
			{
				AcceptAmount = er.ReadInt32();
			}
			if (er.BaseStream.Position < er.BaseStream.Length)
			{
				TotalRecall = er.ReadInt32() == 1;
			}
			ms.Dispose();
			ResetDefaultRegexes();

			return true;
		}
		/// <summary>
		/// Always writes the headered layout with every optional field, so DeserializeNew reads the
		/// output back. Tokens[0] is skipped and ids are written minus one. Default-regex names
		/// such as "num" are saved as ordinary tokens. Only pattern text is stored, and the loader
		/// reapplies its own options.
		/// </summary>
		public void Serialize(Stream s)
		{
			ExBinaryWriter ew = new ExBinaryWriter(s);
			ew.Write(c_MagicHeader);

			ew.Write((uint)(Tokens.Count - 1));
			for (int n = 1; n < Tokens.Count; n++)
				ew.Write(Tokens[n]);

			ew.Write((uint)Regexes.Count);
			for (int n = 0; n < Regexes.Count; n++)
			{
				ew.Write(Regexes[n].Key.ToString());
				ew.Write(Regexes[n].Value - 1);
			}

			ew.Write((uint)Lexicon.Length);
			for (int n = 0; n < Lexicon.Length; n++)
			{
				ew.Write(Lexicon[n]);
				ew.Write(LexiconTokens[n] - 1);
			}
			ew.Write(SplitByChars);
			ew.Write((uint)SuperRegexes.Count);
			for (int n = 0; n < SuperRegexes.Count; n++)
			{
				ew.Write(SuperRegexes[n].Key.ToString());
				ew.Write(SuperRegexes[n].Value - 1);
			}

			ew.Write(AcceptAmount);
			ew.Write(TotalRecall ? 1 : 0);
		}

		/// <summary>
		/// Lower-cases the name and appends it when absent; for example, with 5 tokens present,
		/// "NUM" is stored as "num" and gets id 5.
		/// </summary>
		uint GetOrCreateTokenNumber(string token)
		{
			int result = Tokens.IndexOf(token.ToLower());

			if (result == -1)
			{
				result = Tokens.Count;
				Tokens.Insert(result, token.ToLower());
			}

			return (uint)result;
		}

		/// <summary>
		/// The duplicate check scans Regexes only and compares both pattern text and id. New rules
		/// go to the front, so they are tried before earlier ones.
		/// </summary>
		public void AddRegex(string regex, string token, bool super)
		{
			uint num = GetOrCreateTokenNumber(token);

			foreach (KeyValuePair<Regex, uint> current in Regexes)
			{
				if ((int)current.Value == (int)num && current.Key.ToString() == regex)
					return;
			}

			(super ? SuperRegexes : Regexes).Insert(0, new KeyValuePair<Regex, uint>(new Regex(regex, RegexOptions.Compiled), num));
		}
		/// <summary>
		/// Returns the exclusive end of the next candidate span beginning at start, or -1 when
		/// start is the end. Take "12 main st" without splitByChars: from 0 it returns 3, from 3 it
		/// returns 8, from 8 it finds no separator and returns 10, and from 10 it returns -1.
		/// DoTokenise therefore tries "12", "12 main" and "12 main st".
		/// </summary>
		int GetNextSep(string address, int start)
		{
			if (start == address.Length)
				return -1;

			int next = start + 1;
			if (splitByChars)
			{
				while (next > 0 && next < address.Length && address.Substring(start, next - start).Trim(trimChars).Equals(""))
					next++;
			}
			else
			{
				next = address.IndexOfAny(splitChars, start) + 1;
				while (next > 0 && address.Substring(start, next - start).Trim(trimChars).Trim(splitChars).Equals(""))
					next = address.IndexOfAny(splitChars, next) + 1;
			}
			// A one-character step is returned as start + 1; next == 0 means no separator was
			// left, so the span runs to the end.
			if (next - 1 == start)
				return start + 1;
			else if (next == 0)
				return address.Length;
			else
				return next;
		}

		public uint GetToken(string str)
		{
			string trash;
			return GetToken(str, out trash);
		}

		/// <summary>
		/// "\0" stands for end of line and returns id 0; null, empty or unmatched input returns
		/// uint.MaxValue. Input is trimmed, lower-cased and accent-replaced first, whereas Tokenize
		/// lower-cases invariantly and replaces no accents.
		/// </summary>
		public uint GetToken(string str, out string value)
		{
			if (str == "\0")
			{
				value = str;
				return 0;
			}
			if (string.IsNullOrEmpty(str))
			{
				value = str;
				return uint.MaxValue;
			}

			str = str.Trim().ToLower();
			StringUtil.ReplaceAccentedChars(ref str);

			foreach (KeyValuePair<Regex, uint> current in SuperRegexes)
			{
				var m = current.Key.Match(str);
				if (m.Success)
				{
					value = RetrieveAcceptedSection(m);
					return current.Value;
				}
			}

			var index = Array.BinarySearch(Lexicon, str, StringComparer.InvariantCulture);
			if (index >= 0)
			{
				value = str;
				// The high bit of a stored id is masked off here; TryLexicon masks the same
				// way.
				return LexiconTokens[index] & 0x7FFFFFFF;
			}

			foreach (KeyValuePair<Regex, uint> current in Regexes)
			{
				var m = current.Key.Match(str);
				if (m.Success)
				{
					value = RetrieveAcceptedSection(m);
					return current.Value;
				}
			}

			foreach (KeyValuePair<Regex, uint> current in DefaultRegexes)
			{
				var m = current.Key.Match(str);
				if (m.Success)
				{
					value = RetrieveAcceptedSection(m);
					return current.Value;
				}
			}

			value = str;
			return uint.MaxValue;
		}

		/// <summary>
		/// Returns the whole match unless a group named "keeper" captured text; in that case all
		/// its captures are joined, so captures "12" and "b" give "12b".
		/// </summary>
		private static string RetrieveAcceptedSection(Match m)
		{
			string rval;
			if (m.Groups["keeper"].Length == 0)
			{
				rval = m.Value;
			}
			else
			{
				rval = "";
				var g = m.Groups["keeper"];
				foreach (Capture c in g.Captures)
				{
					rval += c.Value;
				}
			}
			return rval;
		}

		/// <summary>
		/// The callback receives the live list, which changes afterwards, so it must copy anything
		/// it keeps. Returning false throws AbortException, which unwinds the whole recursion and
		/// is swallowed here.
		/// </summary>
		public void Tokenize(string address, TokeniserCallback callback)
		{
			address = address.Trim(trimChars).ToLowerInvariant();
			try
			{
				DoTokenise(address, new List<KeyValuePair<Tokenization, string>>(), 0, callback);
			}
			catch (AbortException)
			{
			}
		}
		void DoTokenise(string address, List<KeyValuePair<Tokenization, string>> soFar, int pos, TokeniserCallback callback)
		{
			// A labelling is complete when pos equals the length of the address with outer trim
			// and split characters removed.
			if (pos == address.Trim(trimChars).Trim(splitChars).Length)
			{
				if (!callback(soFar))
					throw new AbortException();
				return;
			}

			// Each span from pos that ends at a successive separator is tried. For each span, only
			// the first matcher family that accepts it recurses, so a lexicon hit hides regex
			// matches for that span. The first span that no family accepts ends the loop, and
			// longer spans are not tried.
			for (int next = GetNextSep(address, pos); next > 0; next = GetNextSep(address, next))
			{
				if (!TrySuperRegex(address, pos, next, soFar, callback) && !TryLexicon(address, pos, next, soFar, callback) &&
					!TryRegex(address, pos, next, soFar, callback) && !TryDefaultRegex(address, pos, next, soFar, callback))
					break;
			}
		}

		private bool TryRegex(string address, int i, int next, List<KeyValuePair<Tokenization, string>> soFar, TokeniserCallback callback)
		{
			var reges = Regexes;
			return TryFromRegexes(address, i, next, soFar, callback, reges, TokenizedBy.Regex);
		}

		private bool TrySuperRegex(string address, int i, int next, List<KeyValuePair<Tokenization, string>> soFar, TokeniserCallback callback)
		{
			var reges = SuperRegexes;
			return TryFromRegexes(address, i, next, soFar, callback, reges, TokenizedBy.SuperRegex);
		}

		private bool TryDefaultRegex(string address, int i, int next, List<KeyValuePair<Tokenization, string>> soFar, TokeniserCallback callback)
		{
			var reges = DefaultRegexes;
			return TryFromRegexes(address, i, next, soFar, callback, reges, TokenizedBy.InbuiltRegex);
		}

		private bool TryFromRegexes(string address, int i, int next, List<KeyValuePair<Tokenization, string>> soFar, TokeniserCallback callback, List<KeyValuePair<Regex, uint>> reges, TokenizedBy tokenizer)
		{
			string token = address.Substring(i, next - i).Trim(trimChars).Trim(splitChars);

			for (int n = 0; n < reges.Count; n++)
			{
				var m = reges[n].Key.Match(token);
				if (!m.Success)
					continue;

				var keeperGroup = m.Groups["keeper"];
				Tokenization t = new Tokenization();
				t.misc = reges[n].Key.ToString();
				t.tokNum = reges[n].Value;
				t.tokenizer = tokenizer;
				if (keeperGroup.Success)
				{
					string ret = "";
					for (int i1 = 0; i1 < keeperGroup.Captures.Count; i1++)
					{
						Capture c = keeperGroup.Captures[i1];
						ret += c.Value;
					}
					soFar.Add(new KeyValuePair<Tokenization, string>(t, ret));
				}
				else
				{
					soFar.Add(new KeyValuePair<Tokenization, string>(t, m.Value));
				}
				// Resumes right after the matched text when it ends before next - 1, otherwise at
				// next. In "flat 3b main", if a rule matches only "flat" in the span "flat 3b",
				// IndexOf gives 0 and the end 4 is below 7, so tokenizing resumes at 4.
				DoTokenise(address, soFar, address.IndexOf(m.Value, i) + m.Value.Length < next - 1
						   ? address.IndexOf(m.Value, i) + m.Value.Length : next, callback);
				soFar.RemoveAt(soFar.Count - 1);
				return true;
			}
			return false;
		}

		private bool TryLexicon(string address, int i, int next, List<KeyValuePair<Tokenization, string>> soFar, TokeniserCallback callback)
		{
			// Exact lookup of the trimmed span; "\0" is accepted as the end-of-line token 0 even
			// though it is not in Lexicon, and recursion resumes at next.
			string token = address.Substring(i, next - i).Trim(trimChars).Trim(splitChars);
			var index = Array.BinarySearch(Lexicon, token, StringComparer.InvariantCulture);
			if (index >= 0 || token == "\0")
			{
				Tokenization t = new Tokenization();
				t.misc = "";
				t.tokNum = token == "\0" ? 0u : LexiconTokens[index] & 0x7FFFFFFF;
				t.tokenizer = token == "\0" ? TokenizedBy.EndOfLine : TokenizedBy.Lexicon;
				soFar.Add(new KeyValuePair<Tokenization, string>(t, token));
				DoTokenise(address, soFar, next, callback);
				soFar.RemoveAt(soFar.Count - 1);
				return true;
			}
			return false;
		}
	}
}
