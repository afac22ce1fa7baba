using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Normalization;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// Scans a free-text query left to right, token by token, for unit designations such as "Unit
    /// 4", "#3", "4 at 208" or "3rd floor". It drives a ParseState cursor and rewinds it when a
    /// partial match fails.
    /// </summary>
    internal class AddressUnitDetector
    {
        // query with units could be in the following formats
        // s = ' ', u = unit, a = unit type alias
        // (s)(a)(s)(u)(s) -> simple simplex     e.g.  " Unit 4 "
        // (s)(a)(s)(u) -> simple prefix         e.g.  " Unit 4"
        // (a)(s)(u)(s) -> simple postfix        e.g.  "Unit 4 "
        // (a)(s)(u) -> raw simple prefix        e.g.  "Unit 4"
        // 
        // (s)(u)(s)(#|at)(s)[1-9][0-9]*[a-z]{0,2} -> simple affixed unit (includes # at as well as dash '-') with space before address number  e.g.  " 4 at 208"
        // u(s)(#|at)(s)[1-9][0-9]*[a-z]{0,2} -> simple raw affixed unit (includes # at as well as dash '-') with space before address number  e.g.  "4 at 208"
        // (s)(u)(#|at)[1-9][0-9]*[a-z]{0,2} -> simple raw affixed unit (includes # at as well as dash '-') with space after address number  e.g.  " 4 at208"
        // u(#|at)[1-9][0-9]*[a-z]{0,2} -> simple raw affixed unit (includes # at as well as dash '-') with no space around address number  e.g.  "4 at208"
        //
        // (s)(a)(s)[1-9][0-9]*[a-z]{0,2} -> simple simplex               e.g.  " unit 429s"     (requires separator between type & number)
        // (s)(a)[1-9][0-9]*[a-z]{0,2} -> simple prefix                   e.g.  " unit 429s"     (requires separator between type & number)
        // (a)(s)[1-9][0-9]*[a-z]{0,2} -> simple prefix postfix           e.g.  "unit 429s"      (requires separator between type & number)
        // (a)[1-9][0-9]*[a-z]{0,2} -> simple raw postfix                 e.g.  "unit 429s"      (requires separator between type & number)
        //
        // (s)[1-9][0-9]*[a-z]{0,2}(s) -> simple simplex exact unit		  e.g.  " 4 "
        // (s)[1-9][0-9]*[a-z]{0,2} -> simple non exact unit              e.g.  " 4"             (not currently supported)
        // [1-9][0-9]*[a-z]{0,2}(s) -> simple raw non exact unit          e.g.  "4 "             (not currently supported)
        //
        // (s)[1-9][0-9]*[a-z]{0,2}(a)(s) -> simple simplex 429(suffix)   e.g.  " 429s unit "    (requires separator between number & suffix alias)
        // (s)[1-9][0-9]*[a-z]{0,2}(a) -> simple prefix 429s(suffix)      e.g.  " 429s unit"     (requires separator between number & suffix alias)
        // [1-9][0-9]*[a-z]{0,2}(s)(a)(s) -> simple postfix 429(suffix)   e.g.  "429s unit "     (requires separator between number & suffix alias)
        // [1-9][0-9]*[a-z]{0,2}(s)(a) -> raw simple postfix 429(suffix)  e.g.  "429s unit"      (requires separator between number & suffix alias)
        //
        // (s)[1-9][0-9]*[a-z]{0,2}((-|..)[1-9][0-9]*[a-z]{0,2}){0,1}(s)  -> simple affixed range or non range affix unit e.g. " 42-47s ", " 4s.4s", " 4s-4s ", " 4 ", " 4s "
        // (s)[1-9][0-9]*[a-z]{0,2}((-|..)[1-9][0-9]*[a-z]{0,2}){0,1}		  -> simple affixed range or non range affix unit e.g. " 42-47s", " 4s.4s", " 4s-4s", " 4"
        //
        // [1-9][0-9]*[a-z]{0,2}((-|..)[1-9][0-9]*[a-z]{0,2}){0,1}(s)	  -> simple postfix range or non range affix unit	e.g.  "42-47s ", "4s.4s ", "4s-4s ", "4 "
        // [1-9][0-9]*[a-z]{0,2}((-|..)[1-9][0-9]*[a-z]{0,2}){0,1}		  -> simple postfix range or non range affix unit	e.g.  "42-47s", "4s.4s", "4s-4s", "4"
        //
        // [a-z][^a-z,\s][0-9][0-9]*((-|..)[1-9][0-9]*[a-z]{0,2}){0,1}[a-z]{0,2} -> simple hyphenated unit with letter prefix  e.g. "a2-5"
        //
        static readonly char[] __tokenSeparators = new char[] { ' ', ',' };
        /// <summary>
        /// Characters allowed between a unit type alias and the unit itself, so "unit#4", "unit.4"
        /// and "unit-4" all match.
        /// </summary>
        static readonly char[] __unitSeparators = new char[] { ' ', '#', '.', '-' };
        /// <summary>
        /// After a single letter only a hyphen may start the numeric part, as in "B-34".
        /// </summary>
        static readonly char[] __letterInitialUnitSeparators = new char[] { '-' };
        /// <summary>
        /// A token starting with one of these is tried as a bare unit with no type alias, as in
        /// "#3", and reported as UnitType.Unit.
        /// </summary>
        static readonly char[] __standaloneUnitSeparators = new char[] { ' ', '#' };

        /// <summary>
        /// "429s" fits because its suffix "s" is one letter. A third letter fails the suffix parse
        /// and rewinds the cursor.
        /// </summary>
        static int __maxUnitLetterSuffixLength = 2;
        /// <summary>
        /// Only one leading letter is allowed, so "a2" parses but "ab2" is rejected.
        /// </summary>
        static int __maxUnitLetterPrefixLength = 1;

        private readonly UnitFormat _unitFormat;
        /// <summary>
        /// Aliases must be unique across all unit types, because Dictionary.Add throws on a
        /// duplicate. The keys are compared exactly as given, while GetUnitTypeFromAlias lowercases
        /// before looking one up.
        /// </summary>
        private readonly Dictionary<string, UnitType> _aliasMap = new Dictionary<string, UnitType>();
        /// <summary>
        /// Kept sorted so that all aliases sharing a prefix sit next to each other, which the alias
        /// scan relies on.
        /// </summary>
        private readonly List<string> _aliasArray = new List<string>();
        /// <summary>
        /// Maps a first letter to the index of the first sorted alias with that letter. An empty
        /// alias would throw when its first character is read.
        /// </summary>
        private readonly Dictionary<char, int> _aliasLetterIndex = new Dictionary<char, int>();
        private readonly Dictionary<UnitType, List<NormalizationProfile.SubstituteValue>> _unitTypeNormalizations;

        internal AddressUnitDetector(Dictionary<UnitType, List<NormalizationProfile.SubstituteValue>> unitTypeNormalizations, UnitFormat unitFormat)
        {
            _unitTypeNormalizations = unitTypeNormalizations;
            _unitFormat = unitFormat;
            ProcessUnitTypeAliases();
        }

        private void ProcessUnitTypeAliases()
        {
            foreach (var unitType in _unitTypeNormalizations.Keys)
            {
                foreach (var substituteValue in _unitTypeNormalizations[unitType])
                {
                    var alias = substituteValue.Value;
                    _aliasArray.Add(alias);
                    _aliasMap.Add(alias, unitType);
                }
            }

            // Sorting must happen before the letter index is built, or the stored indices would
            // not point at each letter's first alias.
            _aliasArray.Sort();

            // store first letter indices
            for (var i = 0; i < _aliasArray.Count; i++)
            {
                var firstLetter = _aliasArray[i][0];
                if (!_aliasLetterIndex.ContainsKey(firstLetter))
                {
                    _aliasLetterIndex.Add(firstLetter, i);
                }
            }
        }

        internal class AddressUnitMatch
        {
            public int Index;
            public int Length;
            public AddressUnit Unit;
        }

        /// <summary>
        /// Reports where each unit was found (index and length in the original query) without
        /// rewriting the query. Separators after a unit are skipped and not counted in its length.
        /// </summary>
        internal List<AddressUnitMatch> FindPossibleUnits(string queryWithUnits)
        {
            var matches = new List<AddressUnitMatch>();
            var parseState = new ParseState(queryWithUnits);
            while (!parseState.IsEndOfQuery)
            {
                if (parseState.CharIsSeparator(__tokenSeparators))
                {
                    ConsumeSeparators(parseState, __tokenSeparators);
                }
                else
                {
                    var matchIndex = parseState.CurrentPosition;
                    AddressUnit parsedAddressUnit;
                    if (TryParseAddressUnit(parseState, out parsedAddressUnit))
                    {
                        matches.Add(new AddressUnitMatch
                        {
                            Index = matchIndex,
                            Unit = parsedAddressUnit,
                            Length = parseState.CurrentPosition - matchIndex,
                        });
                        // The token is reset before the trailing separators are consumed so that
                        // they are not kept as part of a later token.
                        parseState.ResetCurrentToken();
                        ConsumeSeparatorsAfterAddressUnit(parseState);
                    }
                }
                parseState.ResetCurrentToken();
            }
            return matches;
        }

        /// <summary>
        /// Returns the units found and gives back the query with them removed. Leading separators
        /// are dropped, and separators around a removed unit collapse to a single separator, with
        /// any comma kept.
        /// </summary>
        internal List<AddressUnit> ParseAddressUnits(string queryWithUnits, out string queryWithoutUnits)
        {
            var parsedAddressUnits = new List<AddressUnit>();
            queryWithoutUnits = string.Empty;

            var parseState = new ParseState(queryWithUnits);

            while (!parseState.IsEndOfQuery)
            {
                if (!parseState.CharIsSeparator(__tokenSeparators))
                {
                    AddressUnit parsedAddressUnit;
                    if (TryParseAddressUnit(parseState, out parsedAddressUnit))
                    {
                        parsedAddressUnits.Add(parsedAddressUnit);
                        parseState.ResetCurrentToken();
                        ConsumeSeparatorsSurroundingAddressUnit(parseState, ref queryWithoutUnits); // only allow later separators to be added
                    }
                    else
                    {
                        queryWithoutUnits += parseState.CurrentToken;
                    }
                }
                else // initial separator
                {
                    ConsumeSeparators(parseState, __tokenSeparators); // keep adding separators to the new query until we discover a unit
                    // Separators are only added once some text has been kept, so the result never
                    // starts with a separator.
                    if (queryWithoutUnits != string.Empty) 
                    {
                        queryWithoutUnits += parseState.CurrentToken;
                    }
                }
                parseState.ResetCurrentToken();
            }

            return parsedAddressUnits;
        }

        /// <summary>
        /// The first character picks the strategy: a letter that starts some alias, then "#" or
        /// space, then a digit. Every failing path consumes the rest of the token, so the outer
        /// loop always moves forward.
        /// </summary>
        private bool TryParseAddressUnit(ParseState parseState, out AddressUnit addressUnit)
        {
            if (_aliasLetterIndex.ContainsKey(Char.ToLower(parseState.CurrentChar)))
            {
                return TryParseUnitTypeFollowedByUnit(parseState, out addressUnit);
            }
            
            if (parseState.CharIsSeparator(__standaloneUnitSeparators))
            {
                return TryParseStandaloneUnit(parseState, out addressUnit);
            }

            if (Char.IsDigit(parseState.CurrentChar))
            {
                return TryParseUnitFollowedByUnitType(parseState, out addressUnit);
            }

            addressUnit = null;
            ConsumeToken(parseState);
            return false;
        }

        private bool TryParseUnitTypeFollowedByUnit(ParseState parseState, out AddressUnit addressUnit)
        {
            string matchedAlias;
            if (TryParseUnitTypeAlias(parseState, out matchedAlias))
            {
                if (!parseState.IsEndOfQuery && parseState.CharIsSeparator(__unitSeparators))
                {
                    ConsumeSeparators(parseState, __unitSeparators);

                    string unit;
                    if (TryParseUnit(parseState, out unit))
                    {
                        if (TryParseUnitAttachedToStreetNumber(parseState, unit, out addressUnit))
                            return true;

                        addressUnit = new AddressUnit(GetUnitTypeFromAlias(matchedAlias), unit);
                        return true;
                    }
                }
            }
            addressUnit = null;
            ConsumeToken(parseState);
            return false;
        }

        private bool TryParseUnitTypeAlias(ParseState parseState, out string matchedAlias)
        {
            return TryParseUnitTypeAlias(parseState, out matchedAlias, __unitSeparators);
        }

        /// <summary>
        /// Matches the longest run of characters along the sorted alias list, case-insensitively. A
        /// match needs the whole alias followed by one of aliasSeparators or by the end of the
        /// query.
        /// </summary>
        private bool TryParseUnitTypeAlias(ParseState parseState, out string matchedAlias, char[] aliasSeparators)
        {
            matchedAlias = string.Empty;
            if (_aliasLetterIndex.ContainsKey(Char.ToLower(parseState.CurrentChar)))
            {
                var aliasIndex = _aliasLetterIndex[Char.ToLower(parseState.CurrentChar)]; // the current index of alias to consider in alias index search
                var possibleAlias = _aliasArray[aliasIndex]; // start at this letter
                var aliasStartLetter = possibleAlias[0];
                var count = _aliasArray.Count;
                var needle = 0; // letters needle in alias
                while (!parseState.IsEndOfQuery)
                {
                    if (needle == possibleAlias.Length && parseState.CharIsSeparator(aliasSeparators))
                    {
                        matchedAlias = possibleAlias;
                        return true;
                    }

                    // Steps to the next sorted alias until one continues the characters read so
                    // far. For example, with "apartment" and "apt" in the list, reading "apt"
                    // moves from "apartment" to "apt" at the third character.
                    while (needle >= possibleAlias.Length || possibleAlias[needle] != Char.ToLower(parseState.CurrentChar))
                    {
                        aliasIndex++;
                        if (aliasIndex == count)
                        {
                            return false;
                        }
                        possibleAlias = _aliasArray[aliasIndex];
                        var state = parseState.CurrentToken.ToLower(); // current parse state token
                        // The last `needle` characters of the token are the alias prefix read so
                        // far. Any later candidate must start with them, or the search fails.
                        var subState = state.Substring(state.Length - needle); // alias substring we've found so far
                        if (possibleAlias[0] != aliasStartLetter || !possibleAlias.StartsWith(subState)) // ensure our alias still has matching start letters
                        {
                            return false;
                        }
                    }

                    parseState.Advance();
                    needle++;
                }

                if (needle == possibleAlias.Length)
                {
                    matchedAlias = possibleAlias;
                    return true;
                }
            }
            return false;
        }

        // within parse state, assumes current index at position of a parsed unit for example: " unit 3", " #3"
        private bool TryParseUnit(ParseState parseState, out string unit)
        {
            unit = string.Empty;
            if (!TryParseLetterInitialUnit(parseState, out unit))
                TryParseDigitInitialUnitRange(parseState, out unit);

            // we want to reject unit attempts if we are not in separator state after the parse or it was found to be an excluded unit suffix
            if (!parseState.IsEndOfToken && !ArrayUtils.Contains(__tokenSeparators, parseState.CurrentChar) && parseState.CurrentChar != _unitFormat.UnitAttachedToStreetNumberSeparator)
            {
                unit = CleanUpAfterFailedParse(parseState, unit);
            }

            return unit != string.Empty;
        }

        private bool TryParseDigitInitialUnitRange(ParseState parseState, out string unit)
        {
            // successfully parsed first unit (e.g. "5" in "5-7a")
            if (TryParseDigitInitialUnit(parseState, out unit))
            {
                // successfully parsed unit-range separator (e.g. "-" in "5-7a")
                if (!parseState.IsEndOfToken && parseState.CurrentChar == _unitFormat.StreetAndUnitNumberRangeSeparator)
                {
                    var unitRangeSeparator = _unitFormat.StreetAndUnitNumberRangeSeparator.ToString();
                    parseState.Advance();
                    string secondunit;
                    if (TryParseDigitInitialUnit(parseState, out secondunit))
                    {
                        unitRangeSeparator += secondunit;
                        unit += unitRangeSeparator;
                    }
                    else
                    {
                        // Only the range separator is rewound. The first unit stays parsed, so
                        // "5-" yields "5" and the "-" is left for TryParseUnit to judge.
                        unitRangeSeparator = CleanUpAfterFailedParse(parseState, unitRangeSeparator);
                        // fine, but parse separator again at a higher level excluded as a separator -> cleanupafterfail
                    }
                }
            }
            return unit != string.Empty;
        }

        private bool TryParseDigitInitialUnit(ParseState parseState, out string unit)
        {
            unit = string.Empty;
            string unitDigits;
            if (TryParseUnitDigits(parseState, out unitDigits))
            {
                unit += unitDigits;
                string unitSuffix;
                if (TryParseNonExcludedUnitLetterSuffix(parseState, out unitSuffix))
                {
                    unit += unitSuffix;
                }
            }
            return unit != string.Empty;
        }

        private bool TryParseUnitDigits(ParseState parseState, out string unitDigits)
        {
            unitDigits = string.Empty;
            while (!parseState.IsEndOfToken && Char.IsDigit(parseState.CurrentChar))
            {
                unitDigits += parseState.CurrentChar;
                parseState.Advance();
            }
            return unitDigits != string.Empty;
        }

        private bool TryParseLetterInitialUnit(ParseState parseState, out string unit)
        {
            unit = string.Empty;

            if (TryParseLettersUpToBound(parseState, out unit))
            {
                // unit followed by special number suffix or straight up digits
                string digitTypeSuffix;
                if (TryParseUnitDigits(parseState, out digitTypeSuffix) || TryParseUnitNumberSuffix(parseState, out digitTypeSuffix))
                {
                    unit += digitTypeSuffix;
                }
            }
            return unit != string.Empty;
        }

        private bool TryParseLettersUpToBound(ParseState parseState, out string letters)
        {
            letters = string.Empty;

            while (!parseState.IsEndOfToken && Char.IsLetter(parseState.CurrentChar))
            {
                letters += parseState.CurrentChar;
                parseState.Advance();
                // The check runs after each character is read, so the failed letters, including
                // the one past the limit, are all rewound.
                if (letters.Length > __maxUnitLetterPrefixLength)
                {
                    letters = CleanUpAfterFailedParse(parseState, letters);
                    return false;
                }
            }
            return letters != string.Empty;
        }

        private bool TryParseUnitNumberSuffix(ParseState parseState, out string suffix)
        {
            suffix = string.Empty;

            // chap hyphen separator unit ranges, i.e. B-34 -> B-34
            if (!parseState.IsEndOfQuery && ArrayUtils.Contains(__letterInitialUnitSeparators, parseState.CurrentChar))
            {
                suffix += parseState.CurrentChar;
                parseState.Advance();

                string digits;
                if (TryParseUnitDigits(parseState, out digits))
                {
                    suffix += digits;
                }
                else
                {
                    // subword hyphen containing, i.e. oh-oh-su -> take away the hyphen
                    suffix = CleanUpAfterFailedParse(parseState, suffix);
                }
            }

            return suffix != string.Empty;
        }

        private bool TryParseNonExcludedUnitLetterSuffix(ParseState parseState, out string suffix)
        {
            TryParseUnitLetterSuffix(parseState, out suffix);

            var foundSuffix = suffix;
            // Suffixes listed in ExcludedUnitSuffixes are given back to the cursor, so the digits
            // stand alone and the letters stay for the next check.
            var suffixIndex = ArrayUtils.FindIndex(_unitFormat.ExcludedUnitSuffixes, suffixFormat => suffixFormat == foundSuffix);
            if (suffixIndex >= 0)
            {
                suffix = CleanUpAfterFailedParse(parseState, suffix);
            }

            return suffix != string.Empty;
        }

        private bool TryParseUnitLetterSuffix(ParseState parseState, out string suffix)
        {
            suffix = string.Empty;
            while (!parseState.IsEndOfToken && Char.IsLetter(parseState.CurrentChar))
            {
                suffix += parseState.CurrentChar;
                parseState.Advance();
                if (suffix.Length > __maxUnitLetterSuffixLength)
                {
                    suffix = CleanUpAfterFailedParse(parseState, suffix);
                    return false;
                }
            }
            return suffix != string.Empty;
        }

        private UnitType GetUnitTypeFromAlias(string alias)
        {
            if (alias == string.Empty)
                return UnitType.Unit;

            // Aliases are looked up in lowercase. An alias that was configured with capital
            // letters would not be found here and would throw.
            return _aliasMap[alias.ToLower()];
        }

        private bool TryParseStandaloneUnit(ParseState parseState, out AddressUnit addressUnit)
        {
            ConsumeSeparators(parseState, __standaloneUnitSeparators);

            string parsedUnit;
            if(TryParseUnit(parseState, out parsedUnit))
            {
                addressUnit = new AddressUnit(UnitType.Unit, parsedUnit);
                return true;
            }

            addressUnit = null;
            ConsumeToken(parseState);
            return false;
        }

        /// <summary>
        /// First tries an ordinal followed by an alias, as in "3rd floor". If that fails, the
        /// cursor has been rewound, and it falls back to a unit attached to a street number, as in
        /// "4 at 208".
        /// </summary>
        private bool TryParseUnitFollowedByUnitType(ParseState parseState, out AddressUnit addressUnit)
        {
            string unit;
            if (TryParseOrdinalUnit(parseState, out unit))
            {
                ConsumeSeparators(parseState, __unitSeparators);

                string matchedAlias;
                if (!parseState.IsEndOfQuery && TryParseUnitTypeAlias(parseState, out matchedAlias, __tokenSeparators))
                {
                    addressUnit = new AddressUnit(GetUnitTypeFromAlias(matchedAlias), unit);
                    return true;
                }
            }

            if (TryParseUnit(parseState, out unit))
            {
                return TryParseUnitAttachedToStreetNumber(parseState, unit, out addressUnit);
            }

            addressUnit = null;
            ConsumeToken(parseState);
            return false;
        }

        private bool TryParseOrdinalUnit(ParseState parseState, out string unit)
        {
            if (TryParseUnitDigits(parseState, out unit))
            {
                string suffix;
                TryParseUnitLetterSuffix(parseState, out suffix);
                if (ArrayUtils.Contains(_unitFormat.OrdinalSuffixes, suffix))
                {
                    return true;
                }

                // The ordinal suffix is rewound first and then the digits, so the cursor ends back
                // at the start of the number.
                suffix = CleanUpAfterFailedParse(parseState, suffix);
            }

            unit = CleanUpAfterFailedParse(parseState, unit);
            return false;
        }

        /// <summary>
        /// Rewinds the cursor by the length of the failed text and returns an empty string so the
        /// caller can clear its out value in one assignment.
        /// </summary>
        private string CleanUpAfterFailedParse(ParseState parseState, string attemptedParse)
        {
            parseState.Retreat(attemptedParse.Length);
            return string.Empty;
        }

        /// <summary>
        /// Succeeds only when the unit is followed by optional spaces, the
        /// attached-to-street-number separator, optional spaces and then a digit. The street number
        /// itself is left unread for the caller.
        /// </summary>
        private bool TryParseUnitAttachedToStreetNumber(ParseState parseState, string unit, out AddressUnit addressUnit)
        {
            if (unit != string.Empty)
            {
                var spaceBeforeUnitSeparator = parseState.CurrentPosition;
                ConsumeSeparators(parseState, new[] { ' ' });
                var spaceBeforeUnitSeparatorLength = parseState.CurrentPosition - spaceBeforeUnitSeparator;

                if (!parseState.IsEndOfQuery && parseState.CurrentChar == _unitFormat.UnitAttachedToStreetNumberSeparator)
                {
                    parseState.Advance();

                    var spaceBeforeNumber = parseState.CurrentPosition;
                    ConsumeSeparators(parseState, new[]{' '});
                    var spaceBeforeNumberLength = parseState.CurrentPosition - spaceBeforeNumber;

                    if (!parseState.IsEndOfQuery && Char.IsDigit(parseState.CurrentChar))
                    {
                        addressUnit = new AddressUnit(UnitType.Unit, unit);
                        return true;
                    }

                    parseState.Retreat(spaceBeforeNumberLength);
                }

                // Spaces before the separator are given back unless the cursor is at the end of
                // the query or on a range separator.
                if (!parseState.IsEndOfQuery && parseState.CurrentChar != _unitFormat.StreetAndUnitNumberRangeSeparator)
                {
                    parseState.Retreat(spaceBeforeUnitSeparatorLength);
                }
            }

            addressUnit = null;
            ConsumeToken(parseState);
            return false;
        }

        private void ConsumeToken(ParseState parseState)
        {
            while(!parseState.IsEndOfToken)
                parseState.Advance();
        }

        private void ConsumeSeparators(ParseState parseState, char[] separators)
        {
            while (!parseState.IsEndOfQuery && parseState.CharIsSeparator(separators))
            {
                parseState.Advance();
            }
        }

        /// <summary>
        /// Trailing separators on the kept text are trimmed, then one separator is added back: the
        /// separators after the unit if they held a comma, otherwise the ones before it if they
        /// held a comma, otherwise a single space. Nothing is added at the end of the query.
        /// </summary>
        private void ConsumeSeparatorsSurroundingAddressUnit(ParseState parseState, ref string queryWithoutUnits)
        {
            if (queryWithoutUnits != string.Empty)
            {
                bool commaExistsAfterAddressUnit;
                ConsumeSeparatorsAfterAddressUnit(parseState, out commaExistsAfterAddressUnit);

                string separatorsBeforeAddressUnit;
                bool commaExistsBeforeAddressUnit;
                queryWithoutUnits = TrimSeparatorsBeforeAddressUnit(queryWithoutUnits, out separatorsBeforeAddressUnit, out commaExistsBeforeAddressUnit);

                if (!parseState.IsEndOfQuery)
                {
                    queryWithoutUnits += commaExistsAfterAddressUnit
                                            ? parseState.CurrentToken // keep comma and any surrounding separators after address unit
                                            : (commaExistsBeforeAddressUnit
                                                ? separatorsBeforeAddressUnit // keep comma and any surrounding separators before address unit
                                                : " "); // add generic separator
                }
            }
        }

        private void ConsumeSeparatorsAfterAddressUnit(ParseState parseState)
        {
            bool commaExistsAfterAddressUnit;
            ConsumeSeparatorsAfterAddressUnit(parseState, out commaExistsAfterAddressUnit);
        }

        private void ConsumeSeparatorsAfterAddressUnit(ParseState parseState, out bool commaExistsAfterAddressUnit)
        {
            commaExistsAfterAddressUnit = false;

            while (!parseState.IsEndOfQuery && parseState.CharIsSeparator(__tokenSeparators))
            {
                if (parseState.CurrentChar == ',')
                {
                    commaExistsAfterAddressUnit = true;
                }

                parseState.Advance();
            }
        }

        private string TrimSeparatorsBeforeAddressUnit(string queryWithoutUnits, out string separatorsBeforeAddressUnit, out bool commaExistsBeforeAddressUnit)
        {
            separatorsBeforeAddressUnit = string.Empty;
            commaExistsBeforeAddressUnit = false;
            int cursor;
            for (cursor = queryWithoutUnits.Length - 1; cursor >= 0 && ArrayUtils.Contains(__tokenSeparators, queryWithoutUnits[cursor]); cursor--)
            {
                if (queryWithoutUnits[cursor] == ',')
                {
                    commaExistsBeforeAddressUnit = true;
                }
                separatorsBeforeAddressUnit = queryWithoutUnits[cursor] + separatorsBeforeAddressUnit;
            }
            // cursor is the index of the last character that is not a separator. For "Main St, "
            // cursor stops at "t", and the method returns "Main St".
            return queryWithoutUnits.Remove(cursor + 1);
        }

        #region ParseState

        private class ParseState
        {
            private readonly string _query;
            private readonly int _queryLength;
            private int _needle;

            public string CurrentToken { get; private set; }

            public ParseState(string queryWithUnits)
            {
                _query = queryWithUnits;
                _queryLength = queryWithUnits.Length;
                _needle = 0;
                CurrentToken = string.Empty;
            }

            /// <summary>
            /// Throws when the cursor is past the end, so callers check IsEndOfQuery first.
            /// </summary>
            public char CurrentChar => _query[_needle];

            public bool IsEndOfQuery => _needle >= _queryLength;

            public bool IsEndOfToken => IsEndOfQuery || CharIsSeparator(__tokenSeparators);

            public bool CharIsSeparator(char[] separators)
            {
                return ArrayUtils.Contains(separators, CurrentChar);
            }

            public int CurrentPosition => _needle;

            public void Advance()
            {
                CurrentToken += CurrentChar;
                _needle++;
            }

            /// <summary>
            /// Must stay within CurrentToken. Going back further than the token length throws in
            /// Substring.
            /// </summary>
            public void Retreat(int positionsToRetreat)
            {
                CurrentToken = CurrentToken.Substring(0, CurrentToken.Length - positionsToRetreat);
                _needle -= positionsToRetreat;
            }

            public void ResetCurrentToken()
            {
                CurrentToken = string.Empty;
            }
        }

        #endregion ParseState
    }
}
