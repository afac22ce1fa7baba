/*
 * Parses map package file names by extension and prefix: .gbfs and .gbhb files yield a package id
 * taken from the name, and the map data version is what remains once that id is removed. Road
 * edits files are .gbfs names starting with "20", and overlays are road edits or historic traffic
 * files. Extension checks are exact and case-sensitive.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Zennetia.Navigation.Util
{
    public static class GeoBaseFileInfo
    {
        public static string GetPkgId(string filename)
        {
            if (IsGbfsFile(filename) || IsHistoricTrafficFile(filename))
            {
                var fn = Path.GetFileNameWithoutExtension(filename);
                // The pkgid ends at the second underscore, so "ab_cd_ef.gbfs" gives "ab_cd"; an
                // underscore at index 0 does not count.
                var i = -1;
                i = fn.IndexOf('_', i + 1);
                if (i > 0)
                {
                    i = fn.IndexOf('_', i + 1);
                    // With only one underscore IndexOf returns -1 here and the whole name is the pkgid.
                    return i > 0 ? fn.Substring(0, i) : fn;
                }
                // Reached only when there is no underscore after index 0; a road edits name then
                // drops its first 15 characters, and Substring throws for names shorter than that.
                if (IsRoadEditsFile(filename))
                {
                    return fn.Substring(15);
                }
                return fn;   // Case where we didn't find any underscores.  The whole thing is the pkgid.
            }
            // Other extensions return the input unchanged, including any directory part.
            return filename;
        }

        public static bool IsGbfsFile(string name)
        {
            return Path.GetExtension(name).Equals(".gbfs");
        }

        public static bool IsHistoricTrafficFile(string name)
        {
            return Path.GetExtension(name).Equals(".gbhb");
        }

        public static bool IsRoadEditsFile(string name)
        {
            var shortFileName = Path.GetFileName(name);
            return IsGbfsFile(shortFileName) && shortFileName.StartsWith("20", StringComparison.Ordinal);
        }

        public static bool IsGbfsOverlay(string name)
        {
            return IsRoadEditsFile(name) || IsHistoricTrafficFile(name);
        }

        public static string GetMapDataVersion(string filename)
        {
            var fn = Path.GetFileNameWithoutExtension(filename);

            var pkgId = GetPkgId(filename);

            // For ordinary files the version follows the pkgid, so "ab_cd_ef" gives "_ef"; for
            // road edits the pkgid is the tail, so the version is the leading part.
            if (!IsRoadEditsFile(filename))
            {
                return fn.Substring(pkgId.Length);
            }
            return fn.Substring(0, fn.Length - pkgId.Length);
        }

        public static string GetYYQXDataVersion(string filename)
        {
            // Returns the first two-digit year and quarter match such as "21Q3", or an empty
            // string when there is none.
            var match = Regex.Match(filename, "[0-9]{2}Q[1-4]");
            return match.Value;
        }
    }
}
