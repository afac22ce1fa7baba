using LanguageExt;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Mapping
{
    /// <summary>
    /// For processing the URLs which are requested from the server by Mapbox SDK.
    /// </summary>
    public static class TileUrlParser
    {
        /// <summary>
        /// The prefix of the offboard map tiles URLs eg: geostream://{host}?a={auth}&t=1689543400187752448-1527923748810311680-1527904337332141056
        /// URL for vector tiles vs. raster, in Android and iOS, both vector and raster tiles use the same URLs.
        /// The difference is the url loader type.
        /// </summary>
        public const string GeoStreamPrefix = "geostream://";
        /// <summary>
        /// The placeholder in URLs to be replaced with the auth token
        /// </summary>
        public const string AuthReplacementToken = "{auth}";
        /// <summary>
        /// The placeholder in URLs to be replaced with the map style hash.
        /// </summary>
        public const string MapStyleHashReplacementToken = "{msh}";
        /// <summary>
        /// The style server resources URL, the access token is in the URL.
        /// </summary>
        public const string UrlQueryKeyAccessToken = "a";
        public const string UrlQueryKeyTileParams = "t";
        public const string UrlQueryKeyData = "data";
        public const string UrlQueryKeyMapStyleHash = "msh";
        public const string UrlQueryKeyDataSetHash = "dsh";
        public const string UrlQueryKeyDataSetHashVersion = "dshv";
        public const string UrlRasterTile = ".png";
        public const string UrlVectorTile = ".mvt";
        private static Regex TileXyzRegex = new Regex(@"xyz\/(?<Z>\d+)\/(?<X>\d+)\/(?<Y>\d+)(?<Retina>@2x)?\.(?<Format>\w+)", RegexOptions.Compiled);

        /// <summary>
        /// This is a substring test anywhere in the URL, not an extension check. Raster is tested
        /// first, so a URL containing both ".png" and ".mvt" counts as Raster; one with neither
        /// counts as Unknown.
        /// </summary>
        public static TileType GetTileType(string url)
        {
            TileType result = TileType.Unknown;
            if (url.Contains(UrlRasterTile))
            {
                result = TileType.Raster;
            }
            else if (url.Contains(UrlVectorTile))
            {
                result = TileType.Vector;
            }
            return result;
        }

        /// <summary>
        /// Get the value of Mapbox parameter 't' from the url string
        /// </summary>
        /// <param name="url">An offboard map tile or a style server resource URL, eg geostream://{host}?a={auth}&t=1689543400187752448-1527923748810311680-1527904337332141056</param>
        /// <returns>The value of the 't' parameter</returns>
        public static string GetTileParams(string url)
        {
            // Returns an empty string when there is no 't' parameter. The tile regex then fails,
            // so such URLs are never treated as tiles.
            var nameValuePairs = ToNameValuePairs(url);
            if (nameValuePairs.ContainsKey(UrlQueryKeyTileParams))
            {
                return nameValuePairs[UrlQueryKeyTileParams];
            }
            return string.Empty;
        }

        private static Dictionary<string, string> ToNameValuePairs(string url)
        {
            // new Uri throws for relative or malformed URLs. Items without '=' are dropped, and
            // only the first two pieces of a split are kept, so "k=a=b" gives "a". A repeated key
            // makes ToDictionary throw.
            var query =
                from item in new Uri(url).Query.Trim('?').Trim('&').Split('&')
                where item.Contains("=")
                select item.Split('=');
            return query.ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());
        }

        public static bool IsMapTileResourceUrl(string url)
        {
            return TileXyzRegex.Match(GetTileParams(url)).Success;
        }

        public static Option<(int zoom, int x, int y)> ParseMapTileUrl(string url)
        {
            // int.Parse throws for digit runs beyond the int range instead of returning None.
            return from tileXyzMatch in map(TileXyzRegex.Match(GetTileParams(url)),
                                                x => x.Success ? Some(x) : None)
                   select (zoom: int.Parse(tileXyzMatch.Groups["Z"].Value), x: int.Parse(tileXyzMatch.Groups["X"].Value), y: int.Parse(tileXyzMatch.Groups["Y"].Value));
        }
    }
}
