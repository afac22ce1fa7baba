// ReSharper disable ForCanBeConvertedToForeach
// ReSharper disable LocalizableElement

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Geocoding
{
	internal class RegexDecomposer
	{
		/// <summary>
		/// Builds anchored regexes that match shortened beginnings of what the given regex matches,
		/// by repeatedly cutting trailing elements. For example, "^abc$" yields "^abc$", "^ab$" and
		/// "^a$". Duplicate forms are removed, and each result keeps the original options.
		/// </summary>
		public static Regex[] GetPrefixMatchingRegexes(Regex regex)
		{
			var regexString = regex.ToString();

			if (!regexString.StartsWith("^", StringComparison.Ordinal) || !regexString.EndsWith("$", StringComparison.Ordinal))
				throw new ArgumentException("Expected regex that matches an entire string (ie, of the form ^{regex}$)");

			// The anchors are taken off so they are not treated as trailing elements.
			// PadWithStringStartAndEndCharacters later puts them back on every form.
			regexString = regexString.Substring(1, regexString.Length - 2);

			var regexForms = GetDecomposedForms(regexString);
			PadWithStringStartAndEndCharacters(regexForms);
			var ret = regexForms.Distinct().ConvertAll(decomposedForm => new Regex(decomposedForm, regex.Options));

			return ret;
		}

		/// <summary>
		/// Splits at top-level alternation and decomposes each alternative on its own. With
		/// includeInitialString false, an untruncated alternative is left out unless it ends in a
		/// {..} range.
		/// </summary>
		private static List<string> GetDecomposedForms(string regexString, bool includeInitialString = true)
		{
			var ret = new List<string>();
			var splitStrings = SplitAtOrOperators(regexString);

			foreach (var splitStr in splitStrings)
				ret.AddRange(GetDecomposedFormsAfterSplit(splitStr, includeInitialString));

			return ret;
		}

		/// <summary>
		/// Scans backwards so that whole groups and classes can be skipped by jumping to their
		/// opening bracket, which means only a top-level '|' splits. Alternatives come out
		/// last-first: "a|(b|c)" gives "(b|c)", then "a". An escaped character is stepped over
		/// together with its backslash.
		/// </summary>
		private static List<string> SplitAtOrOperators(string regexString)
		{
			int endIndex = regexString.Length - 1, prevSplitIndex = endIndex + 1;
			var ret = new List<string>();
			while (endIndex >= 0)
			{
				if (IsEscapedAtIndex(regexString, endIndex))
				{
					endIndex -= 2;
					continue;
				}
				if (regexString[endIndex] == ')' || regexString[endIndex] == ']')
				{
					// An unmatched closing bracket gives -1 here, which ends the scan, so any '|'
					// before it stays unsplit.
					endIndex = FindMatchingBracket(regexString, endIndex) - 1;
					continue;
				}
				if (regexString[endIndex] == '|')
				{
					ret.Add(regexString.Substring(endIndex + 1, prevSplitIndex - endIndex - 1));
					prevSplitIndex = endIndex;
				}
				endIndex--;
			}
			// Whatever precedes the first top-level '|' becomes the final alternative; with no '|'
			// at all, this is the whole string.
			ret.Add(regexString.Substring(0, prevSplitIndex));

			return ret;
		}

		/// <summary>
		/// Matches a "?&lt;name&gt;" marker made of letters only. The initial variant matches it
		/// only at the start of a string, as in the content of a named group.
		/// </summary>
		private static readonly Regex __groupRegex = new Regex(@"\?\<[a-zA-Z]*\>", Repository.BestCompiledRegexSetting);
		private static readonly Regex __initialGroupRegex = new Regex("^" + __groupRegex, Repository.BestCompiledRegexSetting);

		/// <returns>The new regex forms eg ^(hello)+(w)?$ becomes ^((hello)+(w)?|(hello)+)$.</returns>
		private static List<string> GetDecomposedFormsAfterSplit(string regexString, bool includeInitialString)
		{
			// A leading named-group marker is removed so that truncation works on the group body
			// alone. InsertGroup wraps each form in "(?<name>" and ")" again.
			var groupMatch = __initialGroupRegex.Match(regexString);
			regexString = __initialGroupRegex.Replace(regexString, match => string.Empty);

			var ret = new List<string>();
			var endIndex = regexString.Length - 1;
			var prevQuantifier = Quantifier.GetQuantifier(regexString, endIndex);
			// The untruncated string is kept when requested, or when it ends in a {..} range that
			// ConvertTrailingRanges may rewrite.
			if (includeInitialString || (prevQuantifier != null && prevQuantifier.CouldBeFurtherModified))
				ret.Add(InsertGroup(regexString, groupMatch));

			// Each pass drops the last element (a character, escaped pair, class or group)
			// together with its quantifier. For "abc" the forms are "abc", "ab" and "a".
			while (endIndex >= 0)
			{
				if (IsEscapedAtIndex(regexString, endIndex))
					endIndex -= 2;
				else
				{
					// Jumps over the quantifier to the element it applies to.
					if (prevQuantifier != null)
						endIndex = prevQuantifier.QuantifierIndex - 1;
					if (IsEscapedAtIndex(regexString, endIndex))
						endIndex -= 2;
					else if (regexString[endIndex] == ')')
					{
						// For a group, ParseBrackets supplies forms in which the group body itself
						// is cut short. endIndex then moves to just before the '('.
						var bracketStart = FindMatchingBracket(regexString, endIndex) + 1;
						var decomposedForms = ParseBrackets(regexString, prevQuantifier, bracketStart, endIndex);
						endIndex = bracketStart - 2;
						var decomposedFormsWithGroup = decomposedForms.ConvertAll(form => InsertGroup(form, groupMatch));
						ret.AddRange(decomposedFormsWithGroup);
					}
					else if (regexString[endIndex] == ']')
						endIndex = FindMatchingBracket(regexString, endIndex) - 1;
					else
						endIndex--;
				}

				if (endIndex >= 0)
				{
					var innerQuantifier = Quantifier.GetQuantifier(regexString, endIndex);
					// A shorter form is added only when the dropped element was unquantified or
					// required. If that element was optional, the longer form already matches
					// without it, so "ab?" alone also covers "a". A {..} range on the new last
					// element also forces a form, so ConvertTrailingRanges can adjust it.
					var newRetStringNeeded = prevQuantifier == null || prevQuantifier.IsRequired || (innerQuantifier != null && innerQuantifier.CouldBeFurtherModified);
					if (newRetStringNeeded)
					{
						regexString = regexString.Substring(0, endIndex + 1);
						ret.Add(InsertGroup(regexString, groupMatch));
					}
					prevQuantifier = innerQuantifier;
				}
			}

			return ConvertTrailingRanges(ret);
		}

		private static string InsertGroup(string regexString, Match groupMatch)
		{
			// Leaves the form unchanged unless it came from a named group. In that case the
			// stripped marker is put back inside new parentheses.
			return groupMatch.Success ? AddOuterBrackets(groupMatch.Value + regexString) : regexString;
		}

		private static string AddOuterBrackets(string inputString)
		{
			return '(' + inputString + ')';
		}

		/// <summary>
		/// Parses a regex string starting with "(" and ending with either "$" or ")". For this consideration these
		/// strings both count as delimiter. This method parses the regex in the bracket, and inserts it back into a blank string.
		/// If currentQuantifier is possitive (ie "+", "{2,}" etc), it creates the regex groupRegexString(regexInBrackets)currentQuantifier.
		/// Grouped regexes are also parsed.
		/// </summary>
		private static string[] ParseBrackets(string regexString, Quantifier currentQuantifier, int bracketStart,
											  int bracketEnd)
		{
			// bracketStart is just after the '(' and bracketEnd is the ')'. So the content
			// excludes both brackets, and the prefix is everything before the '('.
			var bracketContent = regexString.Substring(bracketStart, bracketEnd - bracketStart);
			var regexStringWithoutBrackets = regexString.Substring(0, bracketStart - 1);
			var groupMatch = __groupRegex.Match(bracketContent);
			var containsUngroupedData = groupMatch.Success;
			var retStringsWithBrackets = GetDecomposedForms(bracketContent, false);

			// A group that cannot repeat occurs at most once, so its partial forms simply follow
			// the text before it.
			if (currentQuantifier == null || !currentQuantifier.IsRepeatable)
				return AddPrefixToStrings(regexStringWithoutBrackets, retStringsWithBrackets);

			// For a repeatable group, complete repetitions go before a partial one: "(ab)+"
			// becomes "(ab)*a", and "(ab){3}" becomes "(ab){0,2}a".
			currentQuantifier = GetQuantifierPrefix(currentQuantifier, containsUngroupedData);
			var prefixWithFullBracket = regexStringWithoutBrackets + string.Format("({0}){1}", bracketContent, currentQuantifier);
			if (!containsUngroupedData)
				return AddPrefixToStrings(prefixWithFullBracket, retStringsWithBrackets);


			// A "?<name>" marker in the content produces two sets. The first has at least one
			// complete named repetition, followed by a partial repetition with every marker
			// removed. The second has the partial named form directly after the prefix.
			var ret = new List<string>();
			var retStringWithoutSimpleGroups = __groupRegex.Replace(bracketContent, match => string.Empty);
			var secondSetOfRetStringsWithBrackets = GetDecomposedForms(retStringWithoutSimpleGroups, false);
			ret.AddRange(AddPrefixToStrings(prefixWithFullBracket, secondSetOfRetStringsWithBrackets));
			ret.AddRange(AddPrefixToStrings(regexStringWithoutBrackets, retStringsWithBrackets));
			return ret.ToArray();
		}

		private static string[] AddPrefixToStrings(string prefix, List<string> stringsWithoutPrefix)
		{
			return ArrayUtils.ConvertAll(stringsWithoutPrefix, suffix => prefix + suffix);
		}

		private static Quantifier GetQuantifierPrefix(Quantifier fullQuantifier, bool containsGroup)
		{
			// The range start becomes 1 when a named group is present and 0 otherwise. A bounded
			// end drops by one to leave room for the partial repetition, so {2,5} becomes {0,4};
			// an unbounded end stays unbounded.
			var quantifierPrefix = new Quantifier(fullQuantifier) { RangeStart = containsGroup ? 1 : 0 };
			if (quantifierPrefix.RangeEnd != int.MaxValue)
				quantifierPrefix.RangeEnd--;
			return quantifierPrefix;
		}

		/// <param name="regexString">The string in which we wish to search for the bracket's match</param>
		/// <param name="endBracketLoc">The location of the end bracket in the bracket's match</param>
		/// <returns>Returns the index of the start bracket that matches the provided end bracket. If not found, returns -1</returns>
		private static int FindMatchingBracket(string regexString, int endBracketLoc)
		{
			var endChar = regexString[endBracketLoc];
			// Counts nesting of the same bracket type while scanning backwards, and skips escaped
			// characters together with their backslash. Any other end character pairs with '\0',
			// which normally matches nothing, so the result is -1.
			var startChar = endChar == '}' ? '{' : endChar == ']' ? '[' : endChar == ')' ? '(' : '\0';
			var bracketCount = 1;
			for (var i = endBracketLoc - 1; i >= 0; i--)
			{
				if (IsEscapedAtIndex(regexString, i))
				{
					i--;
					continue;
				}
				if (regexString[i] == endChar)
					bracketCount++;
				else if (regexString[i] == startChar && --bracketCount == 0)
					return i;
			}
			return -1;
		}

		private static List<string> ConvertTrailingRanges(List<string> decomposedForms)
		{
			var ret = new List<string>();
			foreach (var regex in decomposedForms)
				ret.AddRange(ConvertTrailingRange(regex));
			return ret;
		}

		/// <summary>
		/// Corrects ranges at the end that don't include 1.
		/// </summary>
		private static List<string> ConvertTrailingRange(string regex)
		{
			var ret = new List<string>();
			Quantifier endQ;

			var reincludeBrackets = false;
			// The outer parentheses of a whole named group are removed so that a trailing range
			// inside it becomes visible; they are restored afterwards.
			if (IsABracketedNamedGroup(regex))
			{
				regex = regex.Substring(1, regex.Length - 2);
				reincludeBrackets = true;
			}

			// A valid trailing {..} range gets its lower bound cut to at most 1, so a prefix
			// showing only some of the repetitions still matches. "a{3,5}" becomes "a{1,5}",
			// "a{2}" becomes "a{1,2}", and "a{0,2}" stays as it is.
			if ((endQ = Quantifier.GetQuantifier(regex, regex.Length - 1)) != null)
				if (endQ.IsRange && endQ.IsValid)
				{
					endQ.RangeStart = Math.Min(1, endQ.RangeStart);
					regex = regex.Substring(0, endQ.QuantifierIndex) + endQ.ToString();
				}

			if (reincludeBrackets)
				regex = AddOuterBrackets(regex);

			ret.Add(regex);
			return ret;
		}

		private static bool IsABracketedNamedGroup(string inputString)
		{
			if (string.IsNullOrEmpty(inputString))
				return false;

			var groupMatch = __initialGroupRegex.Match(inputString.Substring(1));

			// True only when the string starts with "(?<name>" and its final ')' closes the '(' at
			// index 0, so the whole string is one named group.
			return inputString[inputString.Length - 1] == ')'
				   && FindMatchingBracket(inputString, inputString.Length - 1) == 0 && groupMatch.Success;
		}

		/// <summary>
		/// Describes the quantifier ending at a given index as a RangeStart..RangeEnd repetition
		/// count, with int.MaxValue meaning unbounded. It also records where the quantifier begins
		/// and whether it is lazy.
		/// </summary>
		private class Quantifier
		{
			private static readonly char[] __quantifierEnds = new[] { '?', '*', '+', '}' };

			public Quantifier(string regexString, int endIndex)
			{
				// For a lazy form such as "+?", the trailing '?' is stepped over so that the real
				// quantifier character is read.
				if (IsLazyQuantifierEnd(regexString, endIndex))
				{
					IsLazy = true;
					endIndex--;
				}
				_quantifierChar = regexString[endIndex];
				if (IsRange)
				{
					QuantifierIndex = FindMatchingBracket(regexString, endIndex);
					// If no '{' is found, QuantifierIndex stays negative and both bounds stay 0,
					// which makes IsValid false.
					if (QuantifierIndex < 0)
						return;
					var rangeStr = regexString.Substring(QuantifierIndex + 1, endIndex - QuantifierIndex - 1);
					// Parses "{m}", "{m,}" and "{m,n}". A missing or unparsable upper bound
					// becomes int.MaxValue, an unparsable lower bound stays 0, and "{m}" sets both
					// bounds to m.
					var indexOfComma = rangeStr.IndexOf(',');
					if (indexOfComma >= 0)
					{
						int.TryParse(rangeStr.Substring(0, indexOfComma).Trim(), out RangeStart);
						if (!int.TryParse(rangeStr.Substring(indexOfComma + 1).Trim(), out RangeEnd))
							RangeEnd = int.MaxValue;
					}
					else
					{
						int.TryParse(rangeStr.Trim(), out RangeStart);
						RangeEnd = RangeStart;
					}
				}
				else
				{
					// '?' means 0..1, '*' means 0..unbounded, and '+' means 1..unbounded.
					RangeEnd = _quantifierChar == '+' || _quantifierChar == '*' ? int.MaxValue : 1;
					RangeStart = _quantifierChar == '+' ? 1 : 0;
					QuantifierIndex = endIndex;
				}
			}

			private const char LazyOperator = '?';

			private char _quantifierChar;
			public int RangeStart;
			public int RangeEnd;
			public int QuantifierIndex;
			public bool IsLazy;

			public Quantifier(Quantifier quantifier)
			{
				_quantifierChar = quantifier._quantifierChar;
				RangeStart = quantifier.RangeStart;
				RangeEnd = quantifier.RangeEnd;
				QuantifierIndex = quantifier.QuantifierIndex;
				IsLazy = quantifier.IsLazy;
			}

			public static Quantifier GetQuantifier(string regexString, int endIndex)
			{
				return IsQuantifierEnd(regexString, endIndex) ? new Quantifier(regexString, endIndex) : null;
			}

			public static bool IsQuantifierEnd(string regexString, int endIndex)
			{
				return endIndex >= 0 && !IsEscapedAtIndex(regexString, endIndex) && __quantifierEnds.Contains(regexString[endIndex]);
			}

			public static bool IsLazyQuantifierEnd(string regexString, int endIndex)
			{
				return regexString[endIndex] == LazyOperator && IsQuantifierEnd(regexString, endIndex - 1);
			}

			public bool IsValid => QuantifierIndex >= 0 && RangeEnd > 0;

			/// <summary>
			/// Only {..} ranges can be rewritten by ConvertTrailingRange.
			/// </summary>
			public bool CouldBeFurtherModified => IsRange;

			public bool IsRange => _quantifierChar == '}';

			/// <summary>
			/// True when more than one repetition is allowed; ParseBrackets then places complete
			/// repetitions before a partial one.
			/// </summary>
			public bool IsRepeatable => RangeEnd > 1;

			public bool IsRequired => RangeStart > 0;

			public override string ToString()
			{
				// Turns the bounds back into the shortest notation. 1..1 yields nothing, and the
				// common bounds use "+", "*" or "?". Others use braces: 2..2 gives "{2}",
				// 2..unbounded gives "{2,}", and 1..4 gives "{1,4}". The lazy '?' is appended when
				// set.
				if (RangeStart == 1 && RangeEnd == 1)
					return string.Empty;
				var lazyString = IsLazy ? LazyOperator.ToString() : string.Empty;
				string retString;
				if (RangeStart == 1 && RangeEnd == int.MaxValue)
					retString = "+";
				else if (RangeStart == 0 && RangeEnd == int.MaxValue)
					retString = "*";
				else if (RangeStart == 0 && RangeEnd == 1)
					retString = "?";
				else
				{
					var commaStr = RangeStart < RangeEnd ? "," : string.Empty;
					var rangeEndStr = RangeEnd == int.MaxValue || RangeEnd == RangeStart ? string.Empty : RangeEnd.ToString();
					return string.Format("{{{0}{1}{2}}}{3}", RangeStart, commaStr, rangeEndStr, lazyString);
				}
				return retString + lazyString;
			}
		}

		private static void PadWithStringStartAndEndCharacters(List<string> decomposedForms)
		{
			// Puts the anchors removed in GetPrefixMatchingRegexes back on each form, in place.
			for (var i = 0; i < decomposedForms.Count; i++)
				decomposedForms[i] = string.Format("^{0}$", decomposedForms[i]);
		}

		private static bool IsEscapedAtIndex(string regexString, int index)
		{
			// A character counts as escaped when an odd number of backslashes directly precede it.
			// One backslash before a dot escapes it; two do not.
			var precedingBackslashesCount = 0;
			for (var i = index - 1; i >= 0 && regexString[i] == '\\'; i--)
				precedingBackslashesCount++;
			return precedingBackslashesCount % 2 == 1;
		}
	}
}
