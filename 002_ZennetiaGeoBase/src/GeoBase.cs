/*
 * Text, interop and small value helpers for the GeoBase library. StringUtil folds accented text
 * for comparison by lowercasing, stripping diacritics and mapping a few letters. It also escapes
 * text for SQL glob patterns, tidies whitespace and comma/hyphen spacing, expands pipe-delimited
 * "$…#" templates, and hashes bytes into letter strings. It moves UTF-8 strings between managed
 * and native memory, including library string handles resolved through GBInterop. TimeZone mirrors
 * a native record filled by GBInterop and decodes its half-hour-encoded offset and DST rules,
 * while LatLonBoundingBox turns a map or projection view into a lat/lon rectangle by sampling
 * screen points through delegates. GBThread builds background threads that install a Repository on
 * the new thread and register with GBThreadMonitor.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Stateless helpers that work only on their arguments, except the GBStringToString overloads,
    /// which call GBInterop to turn a library string handle into a native UTF-8 pointer.
    /// </summary>
    static class StringUtil
    {
        /// <summary>
        /// Both sides pass through Normalize first, so "Renée" and "RENEE" match because each
        /// becomes "renee".
        /// </summary>
        public static bool NormalizedEqual(string a, string b)
        {
            return StringUtil.Normalize(a) == StringUtil.Normalize(b);
        }
        
        /// <summary>
        /// Ordinal substring test on the normalized forms; note the needle comes first here, unlike
        /// Contains below, which takes the haystack first.
        /// </summary>
        public static bool NormalizedContains(string needle, string haystack)
        {
            return StringUtil.Normalize(haystack).IndexOf(Normalize(needle), StringComparison.Ordinal) >= 0;
        }
        
        /// <summary>
        /// Null or empty input comes back unchanged, because ReplaceAccentedChars returns early for
        /// those.
        /// </summary>
        public static string Normalize(string str)
        {
            StringUtil.ReplaceAccentedChars(ref str);
            return str;
        }

        /// <summary>
        /// True for null, empty or whitespace-only text such as " \t"; Trim uses char.IsWhiteSpace,
        /// so any Unicode whitespace counts.
        /// </summary>
        public static bool IsNullOrTrimmed(string str)
        {
            if(string.IsNullOrEmpty(str))
                return true;
            if(string.IsNullOrEmpty(str.Trim()))
                return true;
            return false;
        }
        
        /// <summary>
        /// One level only: the message and stack trace of ex itself, with inner exceptions ignored.
        /// </summary>
        public static string FormatException(Exception ex)
        {
            return string.Format("{0}\n{1}", ex.Message, ex.StackTrace);
        }
		
		/// <summary>
		/// Recurses through InnerException, appending each level's message and trace with no
		/// separator between levels; the null check ends the recursion and makes a null argument
		/// yield an empty string.
		/// </summary>
		public static string PrintException(Exception ex)
		{
			if(ex == null)
				return string.Empty;

			return ex.Message + " Stacktrace: " + ex.StackTrace + PrintException(ex.InnerException);
		}
        
        /// <summary>
        /// Decides whether a non-ASCII char stands for an ASCII letter; printable ASCII itself
        /// returns false. The four listed letters have no canonical decomposition with an ASCII
        /// base, so they are named explicitly, matching the four that ReplaceAccentedChars maps.
        /// Any other char is decomposed to form D and judged by its first char: 'é' becomes 'e'
        /// plus a combining acute, so it counts, while '漢' decomposes to itself and does not.
        /// </summary>
        public static bool IsAccentedAsciiChar(char character)
        {
            if(IsPrintableAscii(character))
                return false;

            switch(character)
            {
                case 'ø':
                case 'ł':
                case 'ß':
                case 'ʿ':
                    return true;
            }

            string decomposed = character.ToString();

            decomposed = decomposed.Normalize(NormalizationForm.FormD);
            return IsPrintableAscii(decomposed[0]);
        }
        
        /// <summary>
        /// Space (32) through '~' (126); tab, newline, DEL and everything above 126 fall outside.
        /// </summary>
        static bool IsPrintableAscii(char c)
        {
            return c >= ' ' && c < 127;
        }

        /// <summary>
        /// Argument-free form: splits on '|', drops empty segments, keeps plain segments, and
        /// removes the first segment starting with '$'. Any later '$' segments are re-emitted
        /// wrapped in pipes, so "A|$#,|B" gives "AB".
        /// </summary>
        public static string Substitute(string input)
        {
            string[] arr = input.Split("|".ToCharArray());
            string returnString = "";
            bool foundOnce = false;
            foreach(string str in arr)
            {
                if(str.Length > 0)
                {
                    if(str[0] == '$')
                    {
                        if(!foundOnce)
                        {
                            foundOnce = true;
                        }
                        else
                        {
                            returnString += "|" + str + "|";
                        }
                    }
                    else
                        returnString += str;
                }
            }
            return returnString;
        }
        
        /// <summary>
        /// Single-value form of the range overload: "Lanes |$#,|" with 2 gives "Lanes 2,".
        /// </summary>
        public static string Substitute(string input, int num)
        {
            return StringUtil.Substitute(input, num, num, false);
        }

        /// <summary>
        /// The first '$' segment is a repeat template: for each number in the range, '#' becomes
        /// the number and every '$' is removed. "Lanes |$#,|" with 1 to 3 gives "Lanes 1,2,3,", and
        /// with start 3, end 1 and startIsLargerThanEnd true gives "Lanes 3,2,1,". If the flag
        /// disagrees with the order of start and end, the loop never runs and the template yields
        /// nothing. Later '$' segments stay wrapped in pipes for another call, and empty segments
        /// vanish.
        /// </summary>
        public static string Substitute(string input, int start, int end, bool startIsLargerThanEnd)
        {
            string[] arr = input.Split("|".ToCharArray());
            string returnString = "";
            bool foundOnce = false;
            foreach(string str in arr)
            {
                if(str.Length > 0)
                {
                    if(str[0] == '$')
                    {
                        if(!foundOnce)
                        {
                            foundOnce = true;
                            if(startIsLargerThanEnd)
                            {
                                for(int loop = start; loop >= end; loop--)
                                    returnString += str.Replace("#", loop.ToString()).Replace("$", "");
                            }
                            else
                            {
                                for(int loop = start; loop <= end; loop++)
                                    returnString += str.Replace("#", loop.ToString()).Replace("$", "");
                            }
                        }
                        else
                        {
                            returnString += "|" + str + "|";
                        }
                    }
                    else
                        returnString += str;
                }
            }
            return returnString;
        }
        
        /// <summary>
        /// Same template rule as the range form, but '#' takes each element's ToString in array
        /// order; null elements are skipped, so {"a", null, "b"} with "|$#;|" gives "a;b;".
        /// </summary>
        public static string Substitute(string input, object[] array)
        {
            string[] arr = input.Split("|".ToCharArray());
            string returnString = "";
            bool foundOnce = false;
            foreach(string str in arr)
            {
                if(str.Length > 0)
                {
                    if(str[0] == '$')
                    {
                        if(!foundOnce)
                        {
                            foundOnce = true;
                            foreach(object obj in array)
                            {
                                if(obj != null)
                                    returnString += str.Replace("#", obj.ToString()).Replace("$", "");
                            }
                        }
                        else
                        {
                            returnString += "|" + str + "|";
                        }
                    }
                    else
                        returnString += str;
                }
            }
            return returnString;
        }

        /// <summary>
        /// Raises the last UTF-16 code unit by one, so "abc" becomes "abd"; empty input yields an
        /// empty string.
        /// </summary>
        public static string LexicalIncrement(string input)
        {
            if(input.Length < 1)
                return "";
            char lastChar = input[input.Length - 1];
            lastChar++;
            char[] charArray = input.ToCharArray();
            charArray[input.Length - 1] = lastChar;
            string output = new string(charArray);
            return output;
        }
        
        /// <summary>
        /// If input contains accented ascii chars, replace each such char with the
        /// wildcard.  For example, with "%": Renée -> Ren%e
        /// </summary>
        internal static void ReplaceAccentedCharsWithWildcard(ref string inputString, string wildcard)
        {
            // Surrogate pairs are copied through as two code units together and never tested; the
            // result replaces the caller's string through the ref parameter.
            StringBuilder sb = new StringBuilder();
            for(int i=0; i<inputString.Length; i++)
            {
                if(char.IsHighSurrogate(inputString[i]))
                {
                    sb.Append(inputString[i]);
                    i++;
                    sb.Append(inputString[i]);
                    continue;
                }

                if(IsAccentedAsciiChar(inputString[i]))
                {
                    sb.Append(wildcard);
                }
                else
                {
                    sb.Append(inputString[i]);
                }
            }

            inputString = sb.ToString();
        }
        
        /// <summary>
        /// Removes all non-accented non-ascii chars,
        /// otherwise leaving all remaining chars intact.
        /// </summary>
        /// <returns>string after removing chars</returns>
        internal static string RemoveNonAccentedNonAsciiChars(string inputString)
        {
            // Keeps only printable ASCII and accented letters. Surrogate pairs are skipped as a
            // pair, and control characters such as tab fail both tests and are dropped, so
            // "Renée\t漢" becomes "Renée".
            StringBuilder sb = new StringBuilder();
            for(int i=0; i<inputString.Length; i++)
            {
                if(char.IsHighSurrogate(inputString[i]))
                {
                    i++;
                    continue;
                }

                if(IsAccentedAsciiChar(inputString[i]) || IsPrintableAscii(inputString[i]))
                {
                    sb.Append(inputString[i]);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lowercases, doubles single quotes, then brackets glob metacharacters, so "O'Brien*"
        /// becomes "o''brien[*]".
        /// </summary>
        internal static string EscapeSqlForGlobbing(string input)
        {
            return EscapeGlobChars(EscapeSql(input.ToLower()));
        }
        
        /// <summary>
        /// Doubles each single quote so the text can sit inside a single-quoted SQL literal:
        /// "O'Brien" becomes "O''Brien".
        /// </summary>
        public static string EscapeSql(string input)
        {
            return input.Replace("'","''");
        }

        /// <summary>
        /// Wraps each of [ ] * ? in a one-character class so a glob pattern matches it literally,
        /// e.g. "a?b" becomes "a[?]b"; every other character passes unchanged.
        /// </summary>
        internal static string EscapeGlobChars(string searchString)
        {
            StringBuilder options = new StringBuilder();
            for(int i=0; i<searchString.Length; i++)
            {
                char option = searchString[i];
                switch(option)
                {
                    case '[':
                        options.Append("[[]");
                        break;

                    case ']':
                       options.Append("[]]");
                       break;

                    case '*':
                        options.Append("[*]");
                        break;

                    case '?':
                        options.Append("[?]");
                        break;

                    default:
                        options.Append(option);
                        break;
                }

            }

            return options.ToString();
        }
        
        /// <summary>
        /// Reports each ordinal match index from left to right, without overlaps: searching "aa" in
        /// "aaaa" reports 0 and 2, not 1, because the next search starts at foundIndex +
        /// needle.Length. A predicate returning false stops the scan.
        /// </summary>
        public static void ForEachOccurrence(string needle, string haystack, Predicate<int> whenFoundIndex)
        {
            int currentIndex = 0;
            while(currentIndex < haystack.Length)
            {
                int foundIndex = haystack.IndexOf(needle, currentIndex, StringComparison.Ordinal);
                
                if(foundIndex < 0)
                    return;

                if(!whenFoundIndex(foundIndex))
                    return;

                currentIndex = foundIndex + needle.Length;
            }
        }
        
        /// <summary>
        /// Counts bytes up to, not including, the first zero byte, stepping the pointer with
        /// arithmetic that fits the process's pointer size.
        /// </summary>
        internal static int StringLengthBytes(IntPtr p)
        {
            int count = 0;
            while (Marshal.ReadByte(p) != 0)
            {
                count++;
                if(IntPtr.Size == 4)
                    p = new IntPtr(p.ToInt32() + 1);
                else 
                    p = new IntPtr(p.ToInt64() + 1);
            }
            return count;
        }
        
        // Pointer to UTF8 strings
        public static string UTF8PtrToString(IntPtr ptr)
        {
            // A null pointer gives an empty string; otherwise the length comes from scanning for
            // the zero terminator.
            if(ptr == IntPtr.Zero)
                return string.Empty;

            int len = StringLengthBytes(ptr);            
            return UTF8PtrToString(ptr, len);
        }

        /// <summary>
        /// Copies exactly len bytes and decodes them as UTF-8; len counts bytes, not characters,
        /// and should not include the terminator.
        /// </summary>
        public static string UTF8PtrToString(IntPtr ptr, int len)
        {
            if(ptr == IntPtr.Zero || len == 0)
                return string.Empty;

            byte[] gb = new byte[len];

            Marshal.Copy(ptr, gb, 0, len);

            return System.Text.Encoding.UTF8.GetString(gb,0,len);
        }
        
        /// <summary>
        /// Reads one zero-terminated string and sets next to the byte after its terminator, so
        /// repeated calls walk strings packed back to back. On "ab\0cd\0" the first call returns
        /// "ab" and moves next 3 bytes on. A null pointer leaves next null.
        /// </summary>
        public static string UTF8PtrToStringAdvance(IntPtr p, out IntPtr next)
        {
            if(p == IntPtr.Zero)
            {
                next = p;
                return string.Empty;
            }
            
            int len = StringLengthBytes(p);
            
            next = new IntPtr(p.ToInt64() + len + 1);
            
            return UTF8PtrToString(p,len);
        }
        
        /// <summary>
        /// Wraps a raw handle in a gb_string so both forms share one decoding path.
        /// </summary>
        internal static string GBStringToString(this IntPtr ptr)
        {
            return GBStringToString(new GBMarshalHelper.gb_string(){stringId=ptr});
        }
        
        internal static string GBStringToString(IntPtr ptr, int len)
        {
            return GBStringToString(new GBMarshalHelper.gb_string(){stringId=ptr}, len);
        }

        /// <summary>
        /// A zero handle gives an empty string; otherwise GBInterop resolves the handle to a
        /// pointer that is then measured up to its zero byte and decoded as UTF-8.
        /// </summary>
        internal static string GBStringToString(this GBMarshalHelper.gb_string ptr)
        {
            if(ptr.stringId == IntPtr.Zero)
                return string.Empty;

            IntPtr ptrString = GBInterop.GBToStringPointer(ptr);
            
            return UTF8PtrToString(ptrString);
        }

        /// <summary>
        /// As above, but decodes len bytes from the resolved pointer without scanning for a
        /// terminator.
        /// </summary>
        internal static string GBStringToString(GBMarshalHelper.gb_string ptr, int len)
        {
            if(ptr.stringId == IntPtr.Zero)
                return "";
                        
            IntPtr ptrString = GBInterop.GBToStringPointer(ptr);

            return UTF8PtrToString(ptrString, len);
        }

        /// <summary>
        /// Ordinal and case-sensitive; an empty needle is always found.
        /// </summary>
        public static bool Contains(string haystack, string needle)
        { 
            return haystack.IndexOf(needle, StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Ordinal match ignoring case but not accents; NormalizedContains also folds accents.
        /// </summary>
        public static bool CaseInsensitiveContains(string haystack, string needle)
        { 
            return haystack.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static string GetMD5String(string input)
        {
            return GetMD5String(System.Text.Encoding.UTF8.GetBytes(input));
        }

        /// <summary>
        /// An MD5 digest is 16 bytes, so with no length cap the result is 32 letters.
        /// </summary>
        public static string GetMD5String(byte[] bytes)
        {
            using(HashAlgorithm hashAlgorithm = System.Security.Cryptography.MD5.Create())
                return GetHashString(bytes, hashAlgorithm, int.MaxValue);
        }

        /// <summary>
        /// The first 16 bytes of the SHA-512 digest, as 32 letters.
        /// </summary>
        internal static string GetHashString(byte[] bytes)
        {
            // Our limit for dbnames is nominally 32 chars
            return GetSHAString(bytes, 32);
        }

        /// <summary>
        /// All 64 digest bytes, giving 128 letters.
        /// </summary>
        internal static string GetSHA512String(byte[] bytes)
        {
            // No limit
            return GetSHAString(bytes, int.MaxValue);
        }
        
        /// <summary>
        /// The hash provider is disposed after this single use.
        /// </summary>
        internal static string GetSHAString(byte[] bytes, int maxLength)
        {
            using(HashAlgorithm sha512 = new SHA512CryptoServiceProvider())
            {
                return GetHashString(bytes, sha512, maxLength);
            }
        }
        
        /// <summary>
        /// Encodes each digest byte as two letters from 'A' to 'P', low nibble first: 0x3C gives
        /// 'M' (12) then 'D' (3). The length check runs after both letters are appended, so an odd
        /// maxLength yields one letter more than asked, while 32 yields exactly 32.
        /// </summary>
        internal static string GetHashString(byte[] bytes, HashAlgorithm hashAlgorithm, int maxLength)

        {
            byte[] hash = hashAlgorithm.ComputeHash(bytes);

            StringBuilder sb = new StringBuilder();
            
            foreach(byte b in hash)
            {
                sb.Append( (char)('A' + (b & 15)) );
                sb.Append( (char)('A' + ((b >> 4) & 15)) );
                
                if(sb.Length >= maxLength)
                    break;
            }
            
            return sb.ToString();
        }

        /// <summary>
        /// Coalesces adjacent subregions into a single region, e.g.
        /// [WB, TC, TC, Scotland] = [WB, TC, Scotland]
        /// </summary>
        public static IEnumerable<string> CoalesceRegions(IList<string> subregions)
        {
            // Coalesces across empty entries, so [A, "", A, B] gives [A, B].
            return CoalesceRegions(subregions, true);
        }
        
        /// <summary>
        /// Lazily yields each non-empty region unless it repeats the last one yielded. For [WB, TC,
        /// TC, Scotland], WB and TC are new and yielded, the second TC matches prevSubregion and is
        /// skipped, and Scotland is yielded. A non-empty final entry is yielded even when it
        /// repeats, so [A, A] gives [A, A]. Null and empty entries are never yielded.
        /// </summary>
        public static IEnumerable<string> CoalesceRegions(IList<string> subregions, bool coalesceAcrossEmptyRegions)
        {
            string prevSubregion = null;
            for(int iSubregion = 0; iSubregion < subregions.Count; iSubregion++)
            {
                string currentRegion = subregions[iSubregion];
                
                if(string.IsNullOrEmpty(currentRegion) == false)
                {
                    if(currentRegion != prevSubregion || iSubregion == subregions.Count - 1)
                    {
                        prevSubregion = currentRegion;
                        yield return currentRegion;
                        continue;
                    }
                }
                
                // Here an empty entry becomes prevSubregion, so a run broken by it restarts: [A,
                // "", A, B] gives [A, A, B]. A skipped repeat resets prevSubregion to null, so [A,
                // A, A, B] also gives [A, A, B].
                if(!coalesceAcrossEmptyRegions)
                {
                    if(currentRegion == prevSubregion)
                        prevSubregion = null;
                    else
                        prevSubregion = currentRegion;
                }
            }
        }
        
        /// <summary>
        /// Trims the ends, also stripping hyphens in standardise mode, and turns each whitespace
        /// run into one space. Standardise mode also fixes spacing around commas and hyphens. "a \t
        /// b" becomes "a b", and with standardiseSpacing "a ,b - c" becomes "a, b-c".
        /// </summary>
        public static string SimplifyWhiteSpace(string value, bool standardiseSpacing)
        {
            value = standardiseSpacing ? value.Trim(new char[] { ' ', '\t', '\n', '\r', '-' }) : value.Trim();
            
            int pendingWhiteSpaceStart = -1; // -1 = not waiting for whitespace

            char[] chars = null;
            bool hasHyphen = false;

            for(int i = 0; i < value.Length; i++)
            {
                // A hyphen anywhere in the trimmed text makes StripHyphensByCommas run at the end.
                hasHyphen |= value[i] == '-';
                
                if(char.IsWhiteSpace(value[i]))
                {
                    if(pendingWhiteSpaceStart < 0)
                        pendingWhiteSpaceStart = i; // flag the start of the whitespace perdiod
                }
                else // this character is not whitespace
                {
                    if(pendingWhiteSpaceStart >= 0)
                    {
                        // replace the whitespace with a single space, or remove it
                        // (in "standardiseSpacing" when next to commas and hyphens)

                        bool removeSpace = standardiseSpacing &&
                                            // remove space before a comma, after a hyphen, or before a hyphen that doesn't follow a comma
                                            (value[i] == ',' ||
                                            value[i] == '-' && (pendingWhiteSpaceStart == 0 || value[pendingWhiteSpaceStart - 1] != ',') ||
                                            pendingWhiteSpaceStart > 0 && value[pendingWhiteSpaceStart - 1] == '-');

                        // A single whitespace character is overwritten with a space in the char
                        // copy; the length does not change, so indices stay valid.
                        if(pendingWhiteSpaceStart == (i - 1) && !removeSpace)
                        {
                            // lazy-instantiated char-copy so that we can re-use the same string object or re-instantiate it the minimum number of times
                            if(chars == null)
                                chars = value.ToCharArray();
                            
                            chars[pendingWhiteSpaceStart] = ' ';
                        }
                        else
                        {
                            // Earlier in-place edits in the copy are folded into value before it
                            // is rebuilt, or they would be lost when the copy is dropped.
                            if(chars != null)
                            {
                                value = new string(chars);
                                chars = null;
                            }

                            // A longer run, or a space that must go, is cut and replaced by one
                            // space or nothing. i then moves back by the removed length so it
                            // points at the same non-space character: in "a   b" the run at 1..3
                            // becomes one space and i goes from 4 to 2.
                            value = value.Substring(0, pendingWhiteSpaceStart) + (removeSpace ? string.Empty : " ") + value.Substring(i);
                            i -= i - pendingWhiteSpaceStart - (removeSpace ? 0 : 1);
                        }

                        pendingWhiteSpaceStart = -1;
                    }
                    else if(standardiseSpacing && i > 0 && value[i - 1] == ',')
                    {
                        if(chars != null)
                        {
                            value = new string(chars);
                            chars = null;
                        }

                        value = value.Substring(0, i) + " " + value.Substring(i);
                        i++;
                    }
                }
            }
            
            // Flushes in-place replacements made after the last rebuild.
            if(chars != null)
                value = new string(chars);

            return standardiseSpacing & hasHyphen ? StripHyphensByCommas(value) : value;
        }
        
        /// <summary>
        /// Keeps only letters and digits, lowercased with the current culture, so "St. John's 2"
        /// becomes "stjohns2".
        /// </summary>
        public static string ToAlphanumericLowercase(string p)
        {
            string newString = string.Empty;
            for(int loop=0; loop<p.Length; loop++)
            if(char.IsLetterOrDigit(p[loop]))
            {
                newString += char.ToLower(p[loop]).ToString();
            }
            return newString;
        }
        
        /// <summary>
        /// Removes a hyphen run that is directly followed by a comma, or that follows a comma with
        /// only spaces between: "a-,b" becomes "a,b" and "a, -b" becomes "a, b". After a cut, i
        /// moves back to where the run began, so the character that slid into place is examined
        /// next.
        /// </summary>
        private static string StripHyphensByCommas(string value)
        {
            int lastHyphenEncountered = -1, lastCommaEncountered = -1;
            for(int i = 0; i < value.Length; i++)
            {
                if(value[i] == '-')
                {
                    if(lastHyphenEncountered < 0)
                        lastHyphenEncountered = i;
                }
                else
                {
                    if(lastHyphenEncountered >= 0)
                    {
                        if(value[i] == ',' || lastCommaEncountered >= 0)
                        {
                            value = value.Substring(0, lastHyphenEncountered) + value.Substring(i);
                            i -= i - lastHyphenEncountered;
                        }

                        lastHyphenEncountered = -1;
                    }

                    // Any character other than a space or hyphen ends a comma's reach; a comma
                    // itself is re-recorded just below.
                    if(value[i] != ' ')
                        lastCommaEncountered = -1;
                }

                if(value[i] == ',')
                    lastCommaEncountered = i;
            }

            return value;
        }

        /// <summary>
        /// Lowercases with the current culture, strips diacritics, then maps the four letters with
        /// no decomposition: ø to o, ł to l, ß to ss, ʿ to an apostrophe. Lowercasing first lets Ø
        /// and Ł reach the same replacements. Null or empty input is left as it is.
        /// </summary>
        public static void ReplaceAccentedChars(ref string input)
        {   
            if(string.IsNullOrEmpty(input))
                return;

            input = input.ToLower();
            input = RemoveAccent(input);
            input = input.Replace("ø","o");
            input = input.Replace("ł","l");
            input = input.Replace("ß","ss");
            input = input.Replace("ʿ","'");
        }
        
        /// <summary>
        /// Decomposes to form D, drops nonspacing marks and format characters, then recomposes to
        /// form C, so "Renée" becomes "Renee". Hiragana and Katakana are copied from the original
        /// string at index skip instead, so voiced kana keep their marks. "が" decomposes to "か"
        /// plus a combining mark in the kana range; the first is answered by copying "が", and the
        /// loop then stops because skip has reached the input length.
        /// </summary>
        public static string RemoveAccent(string stIn)
        {
            var skip = 0;
            var stFormD = stIn.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            for (var ich = 0; ich < stFormD.Length && skip < stIn.Length; ich++)
            {
                var uc = CharUnicodeInfo.GetUnicodeCategory(stFormD[ich]);
                if (stFormD[ich] >= '\u3040' && stFormD[ich] <= '\u30ff') // Japanese Hiragana and Katakana
                {
                    sb.Append(stIn[skip]);
                    skip++;
                }
                else if (uc != UnicodeCategory.NonSpacingMark &&
                    uc != UnicodeCategory.Format)
                {
                    sb.Append(stFormD[ich]);
                    skip++;
                }
            }
            return (sb.ToString().Normalize(NormalizationForm.FormC));
        }
        
        /// <summary>
        /// Overload that discards the byte length; as an extension it can be called as
        /// s.StringToHGlobalUTF8().
        /// </summary>
        public static IntPtr StringToHGlobalUTF8(this string s)
        {
            int length = 0;
            return StringToHGlobalUTF8(s, out length);
        }

        /// <summary>
        /// Encodes to UTF-8 plus one zero byte in memory from Marshal.AllocHGlobal, which the
        /// caller owns and must release with Marshal.FreeHGlobal. length is the byte count without
        /// the terminator, so "é" gives 2 in a 3-byte block. Null gives IntPtr.Zero and length 0
        /// with no allocation.
        /// </summary>
        public static IntPtr StringToHGlobalUTF8(string s, out int length)
        {
            if (s == null)
            {
                length = 0;
                return IntPtr.Zero;
            }

            var bytes = Encoding.UTF8.GetByteCount(s);
            var buffer = new byte[bytes + 1];
            Encoding.UTF8.GetBytes(s, 0, s.Length, buffer, 0);
            buffer[bytes] = 0;

            IntPtr unmanagedPointer = Marshal.AllocHGlobal((bytes + 1));
            Marshal.Copy(buffer, 0, unmanagedPointer, bytes + 1);
            length = bytes;
            return unmanagedPointer;
        }
    }
    
/// <summary>
/// Kept apart because its method takes a pointer parameter and needs an unsafe context.
/// </summary>
unsafe class StringUtilUnsafe
    {
        /// <summary>
        /// Encodes source into a caller buffer of count bytes, reserving the last byte for the zero
        /// terminator, and returns the number of bytes written before it. With count 0 nothing is
        /// written. If the text needs more than count - 1 bytes, the encoder throws rather than
        /// truncating.
        /// </summary>
        public static unsafe int StringToUTF8Ptr(string source, byte* destination, int count)
        {
            if(count == 0)
                return 0;
             
            int len;
            fixed(char* sourcePtr = source)
            {
                len = Encoding.UTF8.GetEncoder().GetBytes(sourcePtr, source.Length, destination, count - 1, true);
                destination[len] = 0;
            }
            return len;
        }
    }
} //EO namespace Zennetia.GeoBase

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Table of time zone offsets, with a corresponding index number, which is used to
    /// quickly determine the timezone for a given address record.
    /// </summary>
    /// <remarks>
    /// When converting uco_time_zone to .NET Preserve, set pack value to 8 and change the start/end type to .NET
    /// enums of type Zennetia.GeoBase.DayType (the existing enums in that namespace are suitable).
    /// </remarks>
    [JSONSerializable]
    [MakeNativeStruct("timezonestructs.h", "TimeZone", pack=8)]
    public struct TimeZone
    {
        /// <summary>
        /// GetTimeZone only queries the native table for numbers below this.
        /// </summary>
        internal const int MaxTimeZoneNum = 255;

        /// <summary>
        /// Stored in half hours shifted by 13 hours; GMTOffset decodes it.
        /// </summary>
        [Serialize]
        private int gmtOffset;
        
        [Serialize]
        private int hasDst;
        
        [Serialize]
        private int startDay;
        
        [Serialize]
        private int startWeek;
        
        [Serialize]
        private int startMonth;
        
        /// <summary>
        /// Half-hour units, as are endTime's; DSTStartTimeOfDay multiplies by 0.5 hours.
        /// </summary>
        [Serialize]
        private int startTime;
        
        [Serialize]
        private DayType startType;
        
        /// <summary>
        /// Has no Serialize attribute, so it is left out of serialization, but it stays in the
        /// struct that GBInterop receives by ref; endTimestamp is the same.
        /// </summary>
        private ulong startTimestamp;
        
        [Serialize]
        private int endDay;
        
        [Serialize]
        private int endWeek;
        
        [Serialize]
        private int endMonth;
        
        [Serialize]
        private int endTime;
        
        [Serialize]
        private DayType endType;
        
        private ulong endTimestamp;
        
        /// <summary> The GMT time zone. </summary>
        internal static TimeZone GMT
        {
            // 26 decodes through GMTOffset as 26 / 2 - 13 = 0 hours, with DST off.
            get { return new TimeZone {gmtOffset = 26, hasDst = 0}; }
        }

        /// <summary>
        /// Retrieves a time zone by id, or null if unable to be retrieved
        /// </summary>
        internal static TimeZone? GetTimeZone(int file, int tznum)
        {
            // Numbers from MaxTimeZoneNum up give null without a native call; below that, the
            // struct GBInterop fills is returned as is.
            if(tznum < MaxTimeZoneNum)
            {
                TimeZone tz = new TimeZone();
                GBInterop.GeoBaseTimeZoneGetTimeZoneDetails(file, tznum, out tz);
                
                return tz;
            }
            return null;
        }
        
        /// <summary>
        /// Converts a given DateTime into a localized DateTime with respect to this TimeZone.
        /// </summary>
        public DateTime ConvertTime(DateTime time)
        {
            // A DST rule that starts and ends in the same month is rejected before any native
            // call.
            if((hasDst != 0) && startMonth == endMonth)
                throw new UnsupportedTimeZoneException("DST must start and end in different months");
            
            // ToUniversalTime treats an Unspecified kind as local time.
            DateTime timeUTC = time.ToUniversalTime();
            DateTime timeTotalSeconds = new System.DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);

            long tzDifference = 0;
            // Seconds since the Unix epoch go to GBInterop, which returns the offset in seconds to
            // add: 12:00 UTC with -18000 gives 07:00. The result is marked Unspecified because it
            // is neither UTC nor this machine's local time.
            GBInterop.GetOffsetSeconds(ref this, (long) timeUTC.Subtract(timeTotalSeconds).TotalSeconds, out tzDifference);
            DateTime ret = timeUTC.AddSeconds(tzDifference);
            return DateTime.SpecifyKind(ret, DateTimeKind.Unspecified);
        }
        
        /// <inheritdoc cref="DSTStartTimeOfDay" />
        public TimeSpan? DSTStartTimeOfDay
        {
            get
            {
                // A stored startTime of 4 gives 2 hours, i.e. 02:00; null when the zone has no
                // DST.
                return HasDST
                    ? TimeSpan.FromHours(startTime * .5)
                    : null;
            }
        }
        
        /// <inheritdoc cref="DSTEndTimeOfDay" />
        public TimeSpan? DSTEndTimeOfDay
        {
            get
            {
                return HasDST
                    ? TimeSpan.FromHours(endTime * .5)
                    : null;
            }
        }
        
        /// <inheritdoc cref="DSTStartMonth" />
        public int DSTStartMonth
        {
            // The stored month, or 0 when there is no DST, so 0 means no transition; DSTEndMonth
            // follows the same rule.
            get
            {
                return HasDST
                    ? startMonth
                    : 0;
            }
        }
        
        /// <inheritdoc cref="DSTEndMonth" />
        public int DSTEndMonth
        {
            get
            {
                return HasDST
                    ? endMonth
                    : 0;
            }
        }
        
        /// <summary>
        /// Null without DST; otherwise says which day fields below apply, DayOfMonth or DayOfWeek.
        /// </summary>
        public DayType? DSTStartDayType
        {
            get
            {
                return HasDST
                    ? startType
                    : null;
            }
        }

        public DayType? DSTEndDayType
        {
            get
            {
                return HasDST
                    ? endType
                    : null;
            }
        }
        
        /// <inheritdoc cref="DSTStartDayOfMonth" />
        public int DSTStartDayOfMonth
        {
            get
            {
                // Set only for DayOfMonth rules; 0 for other rules or without DST.
                return HasDST && startType == DayType.DayOfMonth
                    ? startDay
                    : 0;
            }
        }
        
        /// <inheritdoc cref="DSTEndDayOfMonth" />
        public int DSTEndDayOfMonth
        {
            get
            {
                return HasDST && endType == DayType.DayOfMonth
                    ? endDay
                    : 0;
            }
        }
        
        /// <inheritdoc cref="DSTStartWeekOfMonth" />
        public int DSTStartWeekOfMonth
        {
            get
            {
                // For DayOfWeek rules, the week-of-month number from startWeek; 0 otherwise.
                return HasDST && startType == DayType.DayOfWeek
                    ? startWeek
                    : 0;
            }
        }

        /// <inheritdoc cref="DSTEndWeekOfMonth" />
        public int DSTEndWeekOfMonth
        {
            get
            {
                return HasDST && endType == DayType.DayOfWeek
                    ? endWeek
                    : 0;
            }
        }
        
        public double GMTOffset
        {
            // Decodes half-hour units shifted by 13 hours: 26 gives 0.0, 16 gives -5.0 and 37
            // gives 5.5.
            get { return ((gmtOffset / 2.0) - 13.0); }
        }
        
        public bool HasDST
        {
            // Any nonzero stored value counts as DST.
            get { return hasDst != 0; }
        }
        
        /// <inheritdoc cref="DSTStartDayOfWeek" />
        public DayOfWeek? DSTStartDayOfWeek
        {
            get
            {
                // startDay is 1-based with 1 as Sunday, so 1 gives Sunday and 7 gives Saturday.
                return HasDST && startType == DayType.DayOfWeek
                    ? (DayOfWeek)((int)DayOfWeek.Sunday + startDay - 1)
                    : null;
            }
        }
        
        /// <inheritdoc cref="DSTEndDayOfWeek" />
        public DayOfWeek? DSTEndDayOfWeek
        {
            get
            {
                return HasDST && endType == DayType.DayOfWeek
                    ? (DayOfWeek)((int)DayOfWeek.Sunday + endDay - 1)
                    : null;
            }
        }
    }

    /// <summary>
    /// Marker attribute; AllMembers is a plain settable flag with no logic here.
    /// </summary>
    internal class PreserveAttribute : Attribute
    {
        public PreserveAttribute()
        {}
        
        public bool AllMembers
        {get;set;}
    }
    
    /// <summary>
    /// Provides static and genric methods to query enumeration types
    /// </summary>
    internal abstract class EnumUtil<T>
    where T : class // enum constraint disabled as Serpent is .NET3.5
    {
        /// <summary>
        /// Retrieves all the values of a specific enum.
        /// <typeparam name="TEnum">Enum type</typeparam>
        /// </summary>
        public static IEnumerable<TEnum> GetValues<TEnum>() where TEnum : T
        {
            // A default instance of the enum is created as the target for FieldInfo.GetValue,
            // which static fields ignore. Each public static field is one named member, so aliases
            // sharing a value appear once per name.
            var list = new List<TEnum>();
            var result = Activator.CreateInstance(typeof(TEnum));
            foreach (var fieldInfo in typeof(TEnum).GetFields(System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.Static))
            {
                list.Add((TEnum)fieldInfo.GetValue(result));
            }
            return list;
        }

        /// <summary>
        /// Tries to parse a type of an enum from a string value
        /// </summary>
        /// <param name="value">The string value of the enum</param>
        /// <param name="result">The resulting enum</param>
        /// <exception cref="System.ArgumentNullException">Value is null</exception>
        /// <exception cref="System.ArgumentException">Value does not refer to a string</exception>
        /// <exception cref="System.OverflowException">Value is outside the underlying type's range</exception>
        /// <returns>Ture if the value was successfully parsed, otherwise false</returns>
        public static bool TryParse<TEnum>(string value, out TEnum result) where TEnum: T
        {
            bool success = false;

            try
            {
                // Case-insensitive parse; any exception yields false and the default value. A
                // numeric string such as "7" parses even when no member has that value, and
                // comma-separated names combine.
                result = (TEnum)Enum.Parse(typeof(TEnum), value, true);
                success = true;
            }
            catch
            {
                result = default(TEnum);
            }

            return success;
        }
    }

    /// <summary>
    /// Fixes T to Enum so that TEnum may be any enum type; the private constructor leaves only the
    /// inherited static methods usable.
    /// </summary>
    internal class EnumUtil : EnumUtil<Enum>
    {
        private EnumUtil()
        {
        }
    }
} //EO namespace Zennetia.GeoBase

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Values used as parameters to methods such as UIController.ZoomLevel.
    /// </summary>
    public sealed class ZoomLevel
    {
        /// <summary>
        /// No instances; the values are reached only through the static properties.
        /// </summary>
        private ZoomLevel() { }
        
        /// <summary>The zoom level when zoomed to street level.</summary>
        public static double StreetLevel { get { return 1.0; } }
        
        /// <summary>The zoom level when zoomed to a typical city level.</summary>
        public static double CityLevel { get { return 50.0; } }

        /// <summary>
        /// The zoom level when zoomed to show the entire USA
        /// in the map view.
        /// </summary>
        public static double AllUSA { get { return 3500.0;} }
        
        /// <summary>
        /// The zoom level when zoomed to show the entire world in the map view.
        /// </summary>
        public static double World { get { return 18000.0; } }
    }
} //EO namespace Zennetia.GeoBase

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Works out the lat/lon rectangle that a projected view covers, using delegates so IProject
    /// and IMap share one calculation.
    /// </summary>
    static class LatLonBoundingBox
    {      
        // This needs to be more than our largest label.
        const int CLIP_BUFFER = 15;

        // Internal Access to facilitate static references.
        internal delegate void LatLontoXYDelegate(out int x, out int y, LatLon loc);
        internal delegate LatLon XYtoLatLonDelegate(int x, int y);

        /// <summary>
        /// Adapts the projection's conversions, view size and heading to the shared calculation;
        /// the IMap overload below does the same for a map.
        /// </summary>
        internal static Rectangle GetRect( IProject proj )
        {
            return GetRect(
                new LatLontoXYDelegate( proj.LatLontoXY ),
                new XYtoLatLonDelegate( proj.XYtoLatLon ),
                proj.Size.Width,
                proj.Size.Height,
                proj.Heading );
        }
        
        internal static Rectangle GetRect( IMap map )
        {
            return GetRect(
                new LatLontoXYDelegate( map.LatLontoXY ),
                new XYtoLatLonDelegate( map.XYtoLatLon ),
                map.Size.Width,
                map.Size.Height,
                map.Heading );
        }
        
        static Rectangle GetRect( LatLontoXYDelegate LatLontoXY, XYtoLatLonDelegate XYtoLatLon, 
                                    int width, int height, double rotation)
        {
            Rectangle ret = new Rectangle();

            // Samples lie CLIP_BUFFER pixels outside the view on every side, so the box also
            // covers items just off screen. Far edges use size + CLIP_BUFFER - 1 because pixel
            // indices end at size - 1, so an 800-wide view puts its east samples at x = 814.
            LatLon nw = XYtoLatLon( -CLIP_BUFFER, -CLIP_BUFFER);
            LatLon sw = XYtoLatLon( -CLIP_BUFFER, height + CLIP_BUFFER - 1);

            LatLon ne = XYtoLatLon( width + CLIP_BUFFER - 1, -CLIP_BUFFER);
            LatLon se = XYtoLatLon( width  + CLIP_BUFFER - 1, height + CLIP_BUFFER - 1);

            LatLon n = XYtoLatLon( width/2, -CLIP_BUFFER);
            LatLon s = XYtoLatLon( width/2, height + CLIP_BUFFER - 1);

            int x, y;
            // Projects both poles to screen; a pole strictly inside the view makes the box span
            // every longitude and run to that pole.
            LatLontoXY(out x, out y, new LatLon(90.0, 0.0));
            int sx, sy;
            LatLontoXY(out sx, out sy, new LatLon(-90.0, 0.0));

            if(x > 0 && y > 0 && x < width && y < height)
            {
                // North pole is in view
                ret.lon1 = -180;
                ret.lon2 = 180;
                ret.lat1 = sw.Lat;
                ret.lat2 = 90.0;
            }
            else if(sx > 0 && sy > 0 && sx < width && sy < height)
            {
                // South pole is in view
                ret.lon1 = -180;
                ret.lon2 = 180;
                ret.lat1 = -90.0;
                ret.lat2 = nw.Lat;
            }
            else if( rotation != 0 )
            {
                // The simplest thing to do when the map is rotated is to calculate the min/max extent of all four corners.
                ret.lon1 = Math.Min( Math.Min( nw.Lon, sw.Lon ),
                                        Math.Min( ne.Lon, se.Lon ) );
                ret.lon2 = Math.Max( Math.Max( nw.Lon, sw.Lon ),
                                        Math.Max( ne.Lon, se.Lon ) );
                ret.lat1 = Math.Min( Math.Min( nw.Lat, sw.Lat ),
                                        Math.Min( ne.Lat, se.Lat ) );
                ret.lat2 = Math.Max( Math.Max( nw.Lat, sw.Lat ),
                                        Math.Max( ne.Lat, se.Lat ) );
            }
            else
            {
                // Unrotated view: the sign of n.Lat + s.Lat picks the hemisphere the view mostly
                // lies in. In the north the top limit comes from the top-centre sample and the
                // bottom from the south-west corner. In the south the bottom comes from the
                // bottom-centre sample and the top from the north-west corner. Longitudes come
                // from the two top corners either way.
                if( n.Lat + s.Lat > 0 )
                {
                    ret.lon1 = nw.Lon;
                    ret.lon2 = ne.Lon;
                    ret.lat1 = sw.Lat;
                    ret.lat2 = n.Lat;
                }
                else
                {
                    ret.lon1 = nw.Lon;
                    ret.lon2 = ne.Lon;
                    ret.lat1 = s.Lat;
                    ret.lat2 = nw.Lat;
                }
            }
            
            return ret;
        }
    }
    
} //EO namespace Zennetia.GeoBase

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Simple class used to hold a Speed and Units
    /// </summary>
    [JSONSerializable]
    public class SpeedValue
    {
        /// <summary>
        /// Marks a speed that was never set.
        /// </summary>
        private const int SpeedUnknown = -1;
        
        [Serialize]
        public int Value;
        
        [Serialize]
        public SpeedUnit Units;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="Value"> Speed </param>
        /// <param name="Units"> Units of speed (KPH or MPH) </param>
        public SpeedValue(int Value, SpeedUnit Units)
        {
            this.Value = Value;
            this.Units = Units;
        }

        /// <summary>
        /// Both fields start unknown, so IsValid is false until real values are assigned.
        /// </summary>
        public SpeedValue()
        {
            Value	= SpeedUnknown;					
            Units	= SpeedUnit.Unknown;
        }
        
        public bool IsValid
        {
            // Needs both a known value and known units; new SpeedValue(-1, someUnit) is also
            // invalid.
            get{ return Value != SpeedUnknown && Units != SpeedUnit.Unknown; }
        }
    }

    public class HoursMinsValue
    {
        public int Hours;
        public int Minutes;

        /// <summary>
        /// Negative inputs clamp to 0; there is no upper bound or carry, so 75 minutes stays 75.
        /// </summary>
        public HoursMinsValue( int Hours, int Minutes)
        {
            this.Hours   = Math.Max( Hours, 0 );
            this.Minutes = Math.Max( Minutes, 0 );
        }
    }

    /// <summary>
    /// Wraps Thread to ensure a Repository is present on the created thread
    /// </summary>
    public static class GBThread
    {
        /// <summary>
        /// Run a thread
        /// </summary>
        [Obsolete("Use RunThread(ThreadStart, Repository, string, ThreadPriority)")]
        public static Thread RunThread( ThreadStart start, Repository repo, string name, ThreadPriority priority, BackgroundThread isBackground)
        {
            // isBackground is ignored; ThreadSettings makes every thread here a background thread.
            return RunThread(start, repo, name, priority);
        }
        
        /// <summary>
        /// Run a thread
        /// </summary>
        public static Thread RunThread( ThreadStart start, Repository repo, string name, ThreadPriority priority)
        {
            // Same as CreateThread, but the thread is started before being returned.
            Thread t = CreateThread(start, repo, name, priority);
            t.Start();
            return t;
        }
        
        /// <summary>
        /// Create a thread
        /// </summary>
        public static Thread CreateThread( ParameterizedThreadStart start, Repository repo, string name, ThreadPriority priority)
        {
            // The wrapper sets CurrentThreadRepository on the new thread before user code runs.
            // DeRegister sits in finally, so it runs even when start throws.
            Thread ret = new Thread(new ParameterizedThreadStart((arg) => { 
                try{
                    Repository.CurrentThreadRepository = repo;
                    start(arg);
                }
                finally
                {
                    GBThreadMonitor.DeRegister();
                }
            }));
            
            ThreadSettings(ret, name, priority);
            // Registration happens on the calling thread at creation, before the caller starts the
            // thread.
            GBThreadMonitor.Register(ret);
            
            return ret;
        }
        
        /// <summary>
        /// Create a thread
        /// </summary>
        [Obsolete("Use CreateThread(ParameterizedThreadStart, Repository, string, ThreadPriority)")]
        public static Thread CreateThread( ParameterizedThreadStart start, Repository repo, string name, ThreadPriority priority, BackgroundThread isBackground)
        {
            return CreateThread(start, repo, name, priority);
        }
        
        public static Thread CreateThread( ThreadStart start, Repository repo, string name, ThreadPriority priority)
        {
            // Parameterless variant with the same wrapper: repository first, DeRegister in
            // finally.
            Thread ret = new Thread(new ThreadStart(() => { 
                try
                {
                    Repository.CurrentThreadRepository = repo;
                    start();
                }
                finally
                {
                    GBThreadMonitor.DeRegister();
                }
            }));
            
            ThreadSettings(ret, name, priority);
            GBThreadMonitor.Register(ret);
            
            return ret;
        }

        [Obsolete("Use CreateThread(ThreadStart, Repository, string, ThreadPriority)")]
        public static Thread CreateThread( ThreadStart start, Repository repo, string name, ThreadPriority priority, BackgroundThread isBackground)
        {
            return CreateThread(start, repo, name, priority);
        }
        
        public static Thread CreateThread( ThreadStart start, int maxStackSize, Repository repo, string name, ThreadPriority priority)
        {
            // maxStackSize goes to the Thread constructor, where 0 means the default stack size.
            Thread ret = new Thread(new ThreadStart(() => { 
                try
                {
                    Repository.CurrentThreadRepository = repo;
                    start();
                }
                finally
                {
                    GBThreadMonitor.DeRegister();
                }
            }), maxStackSize);
            
            ThreadSettings(ret, name, priority);
            GBThreadMonitor.Register(ret);
            
            return ret;            
        }
        
        [Obsolete("Use CreateThread(ThreadStart, int, Repository, string, ThreadPriority)")]
        public static Thread CreateThread( ThreadStart start, int maxStackSize, Repository repo, string name, ThreadPriority priority, BackgroundThread isBackground)
        {
            return CreateThread(start, maxStackSize, repo, name, priority);
        }        

        public static Thread CreateThread( ParameterizedThreadStart start, int maxStackSize, Repository repo, string name, ThreadPriority priority)
        {
            Thread ret = new Thread(new ParameterizedThreadStart((arg) => { 
                try
                {
                    Repository.CurrentThreadRepository = repo;
                    start(arg);
                }
                finally
                {
                    GBThreadMonitor.DeRegister();
                }
            }), maxStackSize);
            
            ThreadSettings(ret, name, priority);
            GBThreadMonitor.Register(ret);
            
            return ret;            
        }

        [Obsolete("Use CreateThread(ParameterizedThreadStart, int, Repository, string, ThreadPriority)")]
        public static Thread CreateThread( ParameterizedThreadStart start, int maxStackSize, Repository repo, string name, ThreadPriority priority, BackgroundThread isBackground)
        {
            return CreateThread(start, maxStackSize, repo, name, priority);
        }
        
        /// <summary>
        /// Background threads do not keep the process alive once foreground threads end.
        /// </summary>
        private static void ThreadSettings(Thread thread, string name, ThreadPriority priority)
        {
            thread.Name = name;
            thread.Priority = priority;
            thread.IsBackground = true;
        }
    }
} //EO namespace Zennetia.GeoBase
