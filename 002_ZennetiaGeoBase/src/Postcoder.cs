/*
 * Looks up postcodes through one or more native postcode readers, one per loaded data file for a
 * country, and splits postcodes into prefix and suffix using regexes taken from a normalization
 * profile. A static callback registered with the native layer does the same regex split for native
 * code, writing UTF-8 results into caller-owned buffers. Most lookups go through
 * GetFakeZipsInPrefix, which asks each reader in turn and stops at the first that answers. Static
 * helpers marshal prefixes and street names to unmanaged memory to build full postcodes. Readers
 * are released by Dispose or the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Class to return postcodes. When the destructor is called it clears up its unmanaged postcode reader object 
	/// minimising native memory usage.
	/// </summary>
	internal class Postcoder : IDisposable
	{
		internal static readonly Regex DefaultPostcodeRegex = new Regex("^(?<prefix>.+)$");
		private Regex _postCodeRegex;
		private Regex[] _postCodePrefixRegexes = new Regex[0];
		private bool _supportsOptionalZeroPrefix;
		/// <summary>
		/// Held in a static field so the delegate handed to native code stays reachable and is not
		/// garbage collected while native code may still call it.
		/// </summary>
		private static SplitterFunc _splitterfunc;
		private IntPtr[] _postcodeReaders;

		internal delegate int SplitterFunc(
			int file_no,
			[In] int country,
			[In] IntPtr postcode,
			[Out] IntPtr prefix,
			[Out] IntPtr suffix,
			int buffsize);

		/// <summary>
		/// Must run before native code needs the splitter callback.
		/// </summary>
		internal static void InitPostcodeSplitter()
		{
			_splitterfunc = SplitPostcode;
			GBInterop.SetGetPostcodeSplitterFunction(_splitterfunc);
		}

		/// <summary>
		/// Native callback: writes the prefix and suffix as NUL-terminated UTF-8, each cut to
		/// buffsize - 1 bytes. With buffsize 8 and a 10-byte prefix, 7 bytes are copied and the NUL
		/// goes at offset 7. Returns 1 whenever the file's country has a regex, even if it does not
		/// match; returns 0 with both buffers empty otherwise.
		/// </summary>
		private static int SplitPostcode(int file_no, int country, IntPtr postcode, IntPtr prefixptr, IntPtr suffixptr,
			int buffsize)
		{
			var repository = SimpleRepository.FindRepository((uint)file_no);
			var regex = repository.GetPostcodeRegexForCountry((Country)country);
			string postcodeStr = postcode.GBStringToString();

			if (regex != null)
			{
				var match = regex.Match(postcodeStr);
				if (match.Success)
				{
					string prefix = match.Groups["prefix"].ToString();
					string suffix = match.Groups["suffix"].ToString();
					var encoded = System.Text.Encoding.UTF8.GetBytes(prefix);
					var count = Math.Min(encoded.Length, buffsize - 1);
					Marshal.Copy(encoded,
						0,
						prefixptr,
						count);
					Marshal.WriteByte(
						new IntPtr(prefixptr.ToInt64() + count),
						0);
					encoded = System.Text.Encoding.UTF8.GetBytes(suffix);
					count = Math.Min(encoded.Length, buffsize - 1);
					Marshal.Copy(encoded,
						0,
						suffixptr,
						count);
					Marshal.WriteByte(
						new IntPtr(suffixptr.ToInt64() + count),
						0);
					return 1;
				}
				// No match: the whole postcode becomes the prefix and the suffix is empty.
				var encoded2 = System.Text.Encoding.UTF8.GetBytes(postcodeStr);
				var count2 = Math.Min(encoded2.Length, buffsize - 1);
				Marshal.Copy(encoded2,
					0,
					prefixptr,
					count2);
				Marshal.WriteByte(
					new IntPtr(prefixptr.ToInt64() + count2),
					0);
				Marshal.WriteByte(suffixptr,
					0);
				return 1;
			}

			Marshal.WriteByte(prefixptr,
				0);
			Marshal.WriteByte(suffixptr,
				0);
			return 0;
		}

		public Postcoder(Country country)
		{
			// Walks the current thread's repository tree and keeps only the files that cover the
			// country; throws when none do.
			var reps = SimpleRepositoriesInRepository(Repository.CurrentThreadRepository);
			reps = reps.FindAll(rep => ArrayUtils.Exists(rep.Countries, x => x == country));
			if (reps.Count == 0)
				throw new InvalidOperationException(country + " is not loaded!");
			var fileNos = reps.ConvertAll(rep => (int)rep.Id).ToArray();
			Init(fileNos, country);
		}

		/// <summary>
		/// Flattens nested multi-repositories depth-first; any other repository kind is rejected.
		/// </summary>
		private List<SimpleRepository> SimpleRepositoriesInRepository(Repository rep)
		{
			if (rep is SimpleRepository)
			{
				return new List<SimpleRepository> { rep as SimpleRepository };
			}
			else if (rep is MultiRepository)
			{
				var sr = new List<SimpleRepository>();
				foreach (Repository r in rep as MultiRepository)
				{
					sr.AddRange(SimpleRepositoriesInRepository(r));
				}

				return sr;
			}
			else
			{
				throw new InvalidOperationException("Cannot use this with a non-local repository");
			}
		}

		public Postcoder(int fileNo, Country country)
		{
			Init(new[] { fileNo }, country);
		}

		/// <summary>
		/// Creates one reader per file, in the order given. Regexes come only from the first file's
		/// profile. Readers must exist before InitPostCodeRegexes, because the optional-zero check
		/// may look up "0" through them.
		/// </summary>
		private void Init(int[] fileNos, Country country)
		{
			_postcodeReaders = new IntPtr[fileNos.Length];
			for (int i = 0; i < fileNos.Length; i++)
			{
				_postcodeReaders[i] = GBInterop.CreatePostcodeReader(fileNos[i], (int)country);
			}

			var repository = SimpleRepository.FindRepository((uint)fileNos[0]);
			InitPostCodeRegexes(repository.GetNormalizationProfile(country));
		}

		/// <summary>
		/// Creates no readers; callers set regexes through InitPostCodeRegexes.
		/// </summary>
		internal Postcoder()
		{
			_postcodeReaders = new IntPtr[0];
		}

		internal void InitPostCodeRegexes(NormalizationProfile normalizationProfile)
		{
			_postCodeRegex = normalizationProfile.PostcodeRegex;
			_postCodePrefixRegexes = normalizationProfile.PostcodePrefixRegexes;
			_supportsOptionalZeroPrefix = CouldBePostCodePrefix("0");
		}

		public bool SupportsPostCodePrefixMatching { get { return _postCodePrefixRegexes.Length != 0; } }
		public bool SupportsOptionalZeroPrefix { get { return _supportsOptionalZeroPrefix; } }

		/// <summary>
		/// Null or empty input is false. Without prefix regexes the check is an actual lookup
		/// through the readers; with them it is only a format match.
		/// </summary>
		public bool CouldBePostCodePrefix(string postcodePrefix)
		{
			if (string.IsNullOrEmpty(postcodePrefix))
				return false;

			if (!SupportsPostCodePrefixMatching)
				return PostcodeExists(postcodePrefix);

			return _postCodePrefixRegexes.Any(regex => regex.Match(postcodePrefix).Success);
		}

		/// <summary>
		/// Succeeds first when the split prefix is found by a reader; validPostcode is then prefix
		/// plus suffix. Otherwise only the first prefix regex that matches decides: with a
		/// successful prefix group it returns true, taking validPostcode from that group and
		/// strippedPostcode from prefix plus suffix groups. Without one it returns false with
		/// isPrefix set.
		/// </summary>
		public bool PostcodeIsValidOrHasValidPrefix(string postcodePrefix, Country country, out string validPostcode, out bool isPrefix, out string strippedPostcode )
		{
			isPrefix = false;
			string prefix = GetPrefixFromPostCode(postcodePrefix, out validPostcode);
			strippedPostcode = validPostcode;
			if (ShortFormPostCodeExists(prefix))
				return true;

			if (SupportsPostCodePrefixMatching)
			{
				foreach (var regex in _postCodePrefixRegexes)
				{
					var match = regex.Match(postcodePrefix);
					if (!match.Success)
						continue;

					if (match.Groups["prefix"].Success)
					{
						validPostcode = match.Groups["prefix"].ToString();
						strippedPostcode = validPostcode;
						if (match.Groups["suffix"].Success)
						{
							strippedPostcode = strippedPostcode + match.Groups["suffix"];
						}
						// isPrefix needs the input to end with the matched prefix, and also needs
						// the split prefix to be empty unless the country is UK.
						isPrefix = (prefix.Length == 0 || country == Country.UK) && postcodePrefix.EndsWith(validPostcode, StringComparison.Ordinal);
						return true;
					}

					isPrefix = true;
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// With a custom split regex, a non-empty prefix counts as a valid format without any
		/// lookup; otherwise the prefix must exist in a reader.
		/// </summary>
		public bool PostcodeHasValidShortFormFormat(string postcode)
		{
			string prefix = GetPrefixFromPostCode(postcode);
			if (_postCodeRegex != null && _postCodeRegex != DefaultPostcodeRegex)
			{
				return !string.IsNullOrEmpty(prefix);
			}
			return ShortFormPostCodeExists(prefix);
		}

		public bool PostcodeExists(string postcode)
		{
			string prefix = GetPrefixFromPostCode(postcode);
			return ShortFormPostCodeExists(prefix);
		}

		private string GetPrefixFromPostCode(string postcode, out string fullPostcode)
		{
			string prefix, suffix;
			SplitSuffixFromPrefix(postcode, out prefix, out suffix);
			fullPostcode = prefix;

			if (!string.IsNullOrEmpty(suffix))
			{
				fullPostcode += suffix;
			}

			return prefix;
		}

		private string GetPrefixFromPostCode(string postcode)
		{
			string prefix, suffix;
			SplitSuffixFromPrefix(postcode, out prefix, out suffix);
			return prefix;
		}

		private bool ShortFormPostCodeExists(string prefix)
		{
			return !String.IsNullOrEmpty(prefix) && GetFakeZipsInPrefix(prefix).Length != 0;
		}

		/// <summary>
		/// Returns true only when the regex matched. With no regex the whole input is the prefix; a
		/// null input or a failed match yields two empty strings.
		/// </summary>
		public bool SplitSuffixFromPrefix(string postcode, out string prefix, out string suffix)
		{
			if (_postCodeRegex == null)
			{
				prefix = postcode;
				suffix = string.Empty;
				return false;
			}

			if (postcode != null)
			{
				var match = _postCodeRegex.Match(postcode);
				if (match.Success)
				{
					prefix = match.Groups["prefix"].ToString();
					suffix = match.Groups["suffix"].ToString();
					return true;
				}
			}

			prefix = string.Empty;
			suffix = string.Empty;
			return false;
		}

		public int[] GetFakeZipsInPostcode(string postcode, Country country)
		{
			string prefix, suffix;
			SplitSuffixFromPrefix(postcode, out prefix, out suffix);

			// For UK, a prefix ending in two digits with a suffix present is first retried with a
			// space before its last character, e.g. "AB12" becomes "AB1 2"; if that finds nothing,
			// the plain prefix is used.
			if (country == Country.UK)
			{
				//If there is no space in the prefix (inward code)
				var fullPostcodeRegex = new Regex("[0-9]{2}$");
				if (fullPostcodeRegex.Match(prefix).Success && !String.IsNullOrEmpty(suffix))
				{
					var postcodeWithFixedInwardCode = prefix.Substring(0, prefix.Length - 1) + " " + prefix.Substring(prefix.Length - 1);
					var fakeZipsInPrefix = GetFakeZipsInPrefix(postcodeWithFixedInwardCode);
					if (fakeZipsInPrefix.Length > 0)
						return fakeZipsInPrefix;
				}
			}

			return GetFakeZipsInPrefix(prefix);
		}

		/// <summary>
		/// Holds at most 128 results per reader. The count is reset before each reader because the
		/// native call overwrites it with the number found. The result array is trimmed to that
		/// count, and the unmanaged prefix is freed even if a call throws.
		/// </summary>
		public virtual int[] GetFakeZipsInPrefix(string prefix)
		{
			var fakeZips = new int[128];
			var count = (uint)fakeZips.Length;
			var prefixPtr = prefix.StringToHGlobalUTF8();
			try
			{
				unsafe
				{
					fixed (int* fakezipsPtr = &fakeZips[0])
					{
						foreach (var postcodeReader in _postcodeReaders)
						{
							count = (uint)fakeZips.Length;
							GBInterop.PostcodeReaderGetFakezipsFromPrefix(postcodeReader, prefixPtr, new IntPtr(fakezipsPtr), ref count);
							if (count > 0)
								break;
						}
					}
				}
				var zips = new int[count];
				Array.Copy(fakeZips, zips, (int)count);
				return zips;
			}
			finally
			{
				GBMarshal.FreeHGlobal(prefixPtr);
			}
		}

		/// <summary>
		/// The 8-byte buffer holds the suffix written by native code as ASCII, with trailing NULs
		/// trimmed; a leading NUL means no suffix. Uniqueness and matched number default to true
		/// and -1 unless native code changes them. An empty result with an empty partial suffix
		/// falls back to the prefix.
		/// </summary>
		public static string GetFullPostcodeMatchingShortPostcodeAndPartialSuffix(uint file_no, Country country, string prefix, string partialSuffix, string[] streetname,
			out bool isUniqueMatch, out int matchedNumber)
		{
			var uniqueMatch = true;
			var matchedNum = -1;
			var fullPostcode = GetFullPostcode(prefix, streetname, (prefixPtr, names) =>
			{
				var partialSuffixPtr = partialSuffix.StringToHGlobalUTF8();
				try
				{
					var bufferLength = 8;
					var suffixBuffer = new byte[bufferLength];
					unsafe
					{
						fixed (byte* suffixPtr = &suffixBuffer[0])
						{
							GBInterop.GeoBaseGetSuffixFromPartialSuffix(prefixPtr, partialSuffixPtr, names, names.Length, file_no, (int)country,
								new IntPtr(suffixPtr), (uint)bufferLength, ref uniqueMatch, ref matchedNum);
						}
					}
					return suffixBuffer[0] != 0 ? System.Text.Encoding.ASCII.GetString(suffixBuffer, 0, suffixBuffer.Length).TrimEnd('\0') : string.Empty;
				}
				finally
				{
					GBMarshal.FreeHGlobal(partialSuffixPtr);
				}
			});
			isUniqueMatch = uniqueMatch;
			matchedNumber = matchedNum;
			if (string.IsNullOrEmpty(fullPostcode) && partialSuffix.Length == 0)
				return prefix;
			return fullPostcode;
		}

		public static string GetFullPostcodeFromShortPostcode(uint file_no, Country country, string prefix, int streetnumber, string[] streetname)
		{
			return GetFullPostcode(prefix, streetname, (prefixPtr, names) =>
			{
				var bufferLength = 8;
				var suffixBuffer = new byte[bufferLength];
				unsafe
				{
					fixed (byte* suffixPtr = &suffixBuffer[0])
					{
						GBInterop.GeoBaseGetFullPostcode(prefixPtr, streetnumber, names, names.Length, file_no,
							(int)country, new IntPtr(suffixPtr), (uint)bufferLength);
					}
				}
				if (suffixBuffer[0] == 0)
					return string.Empty;
				return System.Text.Encoding.ASCII.GetString(suffixBuffer, 0, suffixBuffer.Length).TrimEnd('\0');
			});
		}

		/// <summary>
		/// Converts the prefix and every street name to unmanaged UTF-8 and frees all of them in
		/// finally, even if suffixFunc throws. A null suffix gives an empty string; an empty suffix
		/// gives the prefix alone.
		/// </summary>
		public static string GetFullPostcode(string prefix, string[] streetname, Func<IntPtr, IntPtr[], string> suffixFunc)
		{
			var nameArr = new IntPtr[streetname.Length];
			for (int i = 0; i < nameArr.Length; i++)
			{
				nameArr[i] = streetname[i].StringToHGlobalUTF8();
			}
			var prefixPtr = prefix.StringToHGlobalUTF8();
			try
			{
				var suffix = suffixFunc(prefixPtr, nameArr);
				return suffix != null ? prefix + suffix : string.Empty;
			}
			finally
			{
				GBMarshal.FreeHGlobal(prefixPtr);
				for (int i = 0; i < nameArr.Length; i++)
				{
					GBMarshal.FreeHGlobal(nameArr[i]);
				}
			}
		}

		/// <summary>
		/// Asks each reader in order and stops at the first non-empty position; LatLon.Empty means
		/// no reader knew the postcode.
		/// </summary>
		public virtual LatLon GetCentroidOfPostcode(string postcode)
		{
			var latLon = LatLon.Empty;
			var postcodePtr = postcode.StringToHGlobalUTF8();
			try
			{
				foreach (var postcodeReader in _postcodeReaders)
				{
					GBInterop.PostcodeReaderGetCentroidOfPostcode(postcodeReader, postcodePtr, ref latLon);
					if (latLon != LatLon.Empty)
						break;
				}
			}
			finally
			{
				GBMarshal.FreeHGlobal(postcodePtr);
			}
			return latLon;
		}

		/// <summary>
		/// Releases each native reader and zeroes its slot; the finalizer and Dispose both come
		/// here.
		/// </summary>
		private void Dispose(bool disposing)
		{
			for (int i = 0; i < _postcodeReaders.Length; i++)
			{
				GBInterop.DisposePostcodeReader(_postcodeReaders[i]);
				_postcodeReaders[i] = IntPtr.Zero;
			}
		}

		~Postcoder()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
