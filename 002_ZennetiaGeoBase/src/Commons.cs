/*
 * Integer parsing that reports failure instead of throwing, and a decompression call that passes
 * both buffers unchanged to the interop layer.
 */
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase
{
    internal static class ParseUtil
    {
        // Use instead of int.Parse
        public static bool TryParseInt(string str, out int result)
        {
            // Returns false, with result 0, on null, non-numeric or out-of-range text.
            return int.TryParse(str, out result);
        }
    }

    class Compression
    {
        [Unobfuscated]
        internal static void GbfsDecompress(byte[] source, byte[] dest)
        {
            GBInterop.GeoBase_Filesystem_GBFS_Decompress(source, dest);
        }
    }
}
