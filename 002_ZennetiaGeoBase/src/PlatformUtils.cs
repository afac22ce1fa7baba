/*
 * Reports the host platform family from Environment.OSVersion.Platform.
 */
using System;

namespace Zennetia.GeoBase
{
    internal static class PlatformUtils
    {
        public static bool OnUnix
        {
            get
            {
                var platForm = Environment.OSVersion.Platform;
                return platForm == PlatformID.Unix;
            }
        }

        public static bool OnWindows
        {
            get
            {
                var platForm = Environment.OSVersion.Platform;
                // Any of the three Win32 ids counts as Windows; other ids such as MacOSX make both
                // properties false.
                return platForm == PlatformID.Win32NT || platForm == PlatformID.Win32S || platForm == PlatformID.Win32Windows;
            }
        }
    }
}
