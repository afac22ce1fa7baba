/*
 * Shared helpers: size formatting with translated unit suffixes, MinBy over sequences,
 * pass-throughs to a platform object set through SetIPlatform, and route trace encoding.
 * SerializeRouteTrace turns coordinates into delta strings with CreatePointDeltas, joins them with
 * semicolons and passes the text to CompressAndEncodePoints, which gzips the UTF-8 bytes and
 * returns Base64. ShouldAppSleep and ToDeviceDateFormat need SetIPlatform to have run first, as
 * the field starts null.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using LanguageExt;
using Zennetia.GeoBase;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Logging;
using SimpleIoc = TinyIoC.TinyIoCContainer;
using System.Collections.Generic;
using Zennetia.Navigation.Abstractions;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Util
{
    public static class Util
    {
        /// <summary>
        /// Binary unit sizes, each 1024 times the one before.
        /// </summary>
        public const long SIZE_KB = 1024;
        public const long SIZE_MB = 1048576;
        public const long SIZE_GB = 1073741824;
        public const long SIZE_TB = 1099511627776;

        /// <summary>
        /// Holds the last value given to SetIPlatform; read by ShouldAppSleep and
        /// ToDeviceDateFormat.
        /// </summary>
        private static IPlatform __iPlatform;

        public static void SetIPlatform(IPlatform iPlatform)
        {
            __iPlatform = iPlatform;
        }

        public static string FriendlyDataSize(long size)
        {
            // The translator is resolved from the current TinyIoC container on every call, so one
            // must be registered first.
            var translationService = SimpleIoc.Current.Resolve<ITranslator>();

            // Change the suffix to make it friendlier
            string retString;
            // Comparisons are strict, so a size exactly on a boundary uses the smaller unit:
            // 1048576 bytes gives "1024.0" with the KB suffix, and 1536 gives "1.5". TB and GB
            // show two decimals, MB and KB one.
            if (size > SIZE_TB)
            {
                var friendlySize = (double) (size)/SIZE_TB;
                retString = string.Format("{0:0.00}", friendlySize) + translationService.Translate("data/size/spaced/tb");
            }
            else if (size > SIZE_GB)
            {
                var friendlySize = (double) (size)/SIZE_GB;
                retString = string.Format("{0:0.00}", friendlySize) + translationService.Translate("data/size/spaced/gb");
            }
            else if (size > SIZE_MB)
            {
                var friendlySize = (double) (size)/SIZE_MB;
                retString = string.Format("{0:0.0}", friendlySize) + translationService.Translate("data/size/spaced/mb");
            }
            else if (size > SIZE_KB)
            {
                var friendlySize = (double) (size)/SIZE_KB;
                retString = string.Format("{0:0.0}", friendlySize) + translationService.Translate("data/size/spaced/kb");
            }
            else
            {
                // Plain bytes are shown as a whole number with no decimals.
                retString = size + translationService.Translate("data/size/spaced/b");
            }

            return retString;
        }

        /// <summary>
        /// Uses the default comparer for the projected type.
        /// </summary>
        public static T MinBy<T, TComparable>(this IEnumerable<T> collection, Func<T, TComparable> selector)
        {
            return collection.MinBy(selector, Comparer<TComparable>.Default);
        }

        /// <summary>
        /// Single pass that keeps the first element with the smallest projected value; a tie keeps
        /// the earlier element, because only a strictly smaller value replaces it. An empty source
        /// throws InvalidOperationException.
        /// </summary>
        public static T MinBy<T, TComparable>(this IEnumerable<T> source, Func<T, TComparable> selector, IComparer<TComparable> comparer)
        {
            using (var sourceIterator = source.GetEnumerator())
            {
                if (!sourceIterator.MoveNext())
                {
                    throw new InvalidOperationException();
                }
                var min = sourceIterator.Current;
                var minBy = selector(min);
                while (sourceIterator.MoveNext())
                {
                    var candidate = sourceIterator.Current;
                    var candidateProjected = selector(candidate);
                    if (comparer.Compare(candidateProjected, minBy) < 0)
                    {
                        min = candidate;
                        minBy = candidateProjected;
                    }
                }
                return min;
            }
        }

        /// <summary>
        ///     Whether the app should currently sleep, as reported by the platform.
        /// </summary>
        public static bool ShouldAppSleep => __iPlatform.ShouldAppSleep();

        /// <summary>
        /// Formats a DateTime object appropriately for the device.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string ToDeviceDateFormat(DateTime dateTime)
        {
            return __iPlatform.ToDeviceDateFormat(dateTime);
        }

        /// <summary>
        /// Generates the compressed and encoded route trace for an estimation driver.
        /// </summary>
        /// <param name="trace">Trace for the estimation driver</param>
        public static string SerializeRouteTrace(IList<LatLon> trace)
        {
            // A null trace gives an empty string and nothing is compressed.
            string traceString = string.Empty;
            if (trace != null)
            {
                // next we'll create the point deltas and encode this info in Base64
                var pointDeltasIE = CreatePointDeltas(trace);
                traceString = CompressAndEncodePoints(string.Join(";", pointDeltasIE));
            }

            return traceString;
        }

        /// <summary>
        /// Create the point deltas for sending a DF location.
        /// </summary>
        /// <param name="points">The raw points of the trace</param>
        /// <returns>The first point in degrees, followed by each point's offset from the previous one in microdegrees</returns>
        public static IList<string> CreatePointDeltas(IList<LatLon> points)
        {
            // The first point is written in degrees with six decimals and each later one as
            // integer microdegree differences from the one before, so (1.25, 2.5) then (1.5, 2.25)
            // gives "1.250000,2.500000" then "250000,-250000".
            var XletedPtsC = new List<string>();
            try
            {
                var microdegree = 1000000;

                var firstIteration = true;

                // Replaces previous with a new array holding the current point's microdegrees.
                void UpdateSelfAndPrevious(ref int[] previous, params int[] self)
                {
                    previous = self;
                }

                var previous = new int[2];
                foreach (var locTrace in points)
                {
                    // Either way, we want to transform the point.
                    var xltX = (int)(locTrace.Lat * microdegree);
                    var xltY = (int)(locTrace.Lon * microdegree);

                    // Check for point deltas
                    if (firstIteration)
                    {
                        const string df = "0.000000";
                        firstIteration = false;
                        UpdateSelfAndPrevious(ref previous, xltX, xltY);

                        // ToString uses the invariant culture, so no comma decimal separator can
                        // clash with the "," and ";" separators.
                        XletedPtsC.Add($"{locTrace.Lat.ToString(df, System.Globalization.CultureInfo.InvariantCulture)},{locTrace.Lon.ToString(df, System.Globalization.CultureInfo.InvariantCulture)}");
                    }
                    else
                    {
                        XletedPtsC.Add($"{xltX - previous[0]},{xltY - previous[1]}");

                        UpdateSelfAndPrevious(ref previous, xltX, xltY);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and yields an empty list rather than a partial one.
                Logger.Log($"Exception was thrown while creating point deltas: {e}");
                return new List<string>();
            }
            return XletedPtsC;
        }

        /// <summary>
        /// Compresses and encodes route trace deltas.
        /// </summary>
        /// <param name="input">The route trace deltas</param>
        /// <returns></returns>
        public static string CompressAndEncodePoints(string input)
        {
            var outputbString = System.Text.Encoding.UTF8.GetBytes(input);
            try
            {
                byte[] output;
                using (var originalStream = new MemoryStream())
                using (var compressionStream = new System.IO.Compression.GZipStream(originalStream, System.IO.Compression.CompressionMode.Compress))
                {
                    compressionStream.Write(outputbString, 0, outputbString.Length);
                    // Closing the gzip stream writes its remaining data and footer into the memory
                    // stream; ToArray still works on a closed MemoryStream.
                    compressionStream.Close();
                    output = originalStream.ToArray();
                }
                return Convert.ToBase64String(output);
            }
            catch(Exception e)
            {
                // A failure is logged and gives an empty string, the same result
                // SerializeRouteTrace gives for a null trace.
                Logger.Log($"Error compressing point deltas: {e}");
                return string.Empty;
            }
        }
    }
}
