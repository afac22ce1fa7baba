using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Contains settings (hardcoded public strings) and setting related functions for GeoBase.
    /// Methods in this class are NOT thread safe.
    /// </summary>
    public abstract class Settings
    {
        /// <summary>
        /// Converts a packed version number into its dotted string form.
        /// </summary>
        internal static string VersionToString(uint version)
        {
            var major = (version >> 24) & 0xFF;
            var minor = (version >> 16) & 0xFF;
            var build = (version >> 8) & 0xFF;
            var revision = version & 0xFF;

            return string.Format("{0}.{1}.{2}.{3}", major, minor, build, revision);
        }

        /// <summary>
        /// Version number of GeoBase.
        /// </summary>
        public static string Version
        {
            get { return VersionToString(GbInit.GetManagedVersion()); }
        }

        /// <summary>
        /// Number of waiting threads GeoBase uses to do work.
        /// Put in place to help tweak external threads against GeoBase's threads.
        /// </summary>
        public static int GlobalNumOfWaitingThreads
        {
            get
            {
                return GBInterop.GetGlobalWaitingThreadsCount();
            }
        }

        /// <summary>
        /// Cleans up all internal trees
        /// </summary>
        public static void CleanUp()
        {
            GBInterop.GeoBaseCleanUp();
        }

        /// <summary>
        /// True if watermarks are enabled,
        /// ignored on Android/iPhone as they are always disabled
        /// </summary>
        [Unobfuscated]
        internal static bool WatermarksEnabled
        {
            get { return __WatermarksEnabled; }
            set { __WatermarksEnabled = value; }
        }

        /// <summary>
        /// Returns the platform we are currently built for
        /// </summary>
        public static BuildPlatform Platform
        {
            get
            {
                return BuildPlatform.Windows;
            }
        }

        /// <summary>
        /// True if build has the Beta tag in the stamp or version number
        /// </summary>
        public static bool IsBeta
        {
            // This checks the version of the calling assembly, not this one. A revision of 99 or
            // more counts as beta.
            get { return Assembly.GetCallingAssembly().GetName().Version.Revision >= 99; }
        }

        /// <summary>
        /// Used to perform logic that is only for releases.
        /// </summary>
        [Unobfuscated]
        internal static bool IsRelease
        {
            get
            {
                // The result is cached on the first read, so the first caller's assembly decides
                // it for the rest of the process.
                if (!__IsRelease.HasValue)
                {
                    var callingAssembly = Assembly.GetCallingAssembly();
                    var attributes = callingAssembly.GetCustomAttributes(typeof(ReleaseVersionAttribute), false);
                    __IsRelease = attributes.Length > 0;
                }
                return __IsRelease.Value;
            }
        }

        /// <summary>
        /// Return true if the currently running binary is obfuscated
        /// </summary>
        internal static bool IsObfuscated
        {
            get
            {
                if (!__IsObfuscated.HasValue)
                {
                    var settingsProperties = typeof(Settings).GetProperties(BindingFlags.NonPublic
                                                                            | BindingFlags.Static);
                    __IsObfuscated = !(ArrayUtils.Any<PropertyInfo>(settingsProperties, property =>
                                                              property.Name.ToLower().IndexOf("isobfuscated") != -1));
                }
                return __IsObfuscated.Value;
            }
        }

        /// <summary>
        /// A null value means the property has not been computed yet.
        /// </summary>
        static bool? __IsRelease;
        static bool? __IsObfuscated;

        [Unobfuscated]
        internal static int Main(string[] args)
        {
            return 0;
        }

        internal static string svnrevision = "$Revision$";
        private static bool __WatermarksEnabled = true;

        /// <summary>
        /// The units the routing will use.
        /// </summary>
        public static volatile UnitSystem Units = UnitSystem.ImperialYards;

        /// <summary>
        /// Set to true to use legacy style
        /// </summary>
        public static volatile bool UseLegacyStyle = false;

        /// <summary>
        /// Set to an exception if an error occurs when needing to load localized messages
        /// </summary>
        public static Exception LoadError = null;

        /// <summary>
        /// Can disable and enable culture support.
        /// When this is null/disabled culture support is disabled.
        /// </summary>
        public static volatile MessagesBundle MessagesBundle;

        /// <summary>
        /// Field initializers run before this body, so the revision encoded below is the literal
        /// assigned at its declaration.
        /// </summary>
        static Settings()
        {
            svnrevision = Convert.ToBase64String(Encoding.UTF8.GetBytes(svnrevision));
            
            // The default bundle is en-US, loaded from the langs folder. Set MessagesBundle to
            // null to turn culture support off.
            MessagesBundle = new DirectoryMessagesBundle(GetLangsPath(), "lang.xml", CultureInfo.GetCultureInfo("en-US"), false);
        }

        /// <summary>
        /// Path to language settings and messages.
        /// </summary>
        /// <returns>
        /// Path to language settings and messages.
        /// </returns>
        [Unobfuscated]
        internal static string GetLangsPath()
        {
            return GeoBasePath("langs");
        }
        
        internal static string GetTurnIconsPath()
        {
            return GeoBasePath("TurnIcons");
        }

        /// <summary>
        /// Path to turn message address formats.
        /// </summary>
        /// <returns>
        /// Path to turn message address formats.
        /// </returns>
        public static string GetAddressFormatsPath()
        {
            return GeoBasePath("AddressFormats");
        }

        /// <summary>
        /// Returns an Array of all available cultures
        /// </summary>
        /// <returns>Array of all available cultures</returns>
        public static GBCulture[] GetAvailableCultures()
        {
            return GetLocalCultures();
        }

        /// <summary>
        /// Returns an Array of all available cultures
        /// </summary>
        /// <returns>Array of all available cultures</returns>
        static GBCulture[] GetLocalCultures()
        {
            var available = DirectoryMessagesBundle.GetAvailableCultures(GetLangsPath(), "lang.xml");

            var cultures = new List<GBCulture>();
            // The current bundle's culture is listed first. Available cultures with the same ID
            // are skipped below, so it appears only once.
            if (MessagesBundle != null)
            {
                cultures.Add(new GBCulture(MessagesBundle.CultureID, MessagesBundle.CultureDescription));
            }
            foreach (KeyValuePair<string, string> kp in available)
            {
                if (MessagesBundle == null || kp.Key != MessagesBundle.CultureID)
                {
                    cultures.Add(new GBCulture(kp.Key, kp.Value));
                }
            }

            return cultures.ToArray();
        }

        /// <summary>
        /// Sets the size in bytes of how much memory can be used in the decompression cache.
        /// </summary>
        /// <param name="size">Size in bytes of decompression cache limit.</param>
        [Unobfuscated]
        public static void SetDecompressionCacheSize(uint size)
        {
            GBInterop.GeoBase_Filesystem_GBFS_SetDecompressionCacheSize(size);
        }

        /// <summary>
        /// Enables profiling
        /// </summary>
        [Unobfuscated]
        internal static void EnableGbfsProfiling(
            )
        {
            GBInterop.GeoBase_Filesystem_GBFS_EnableProfiling();
        }

        public static string GeoBasePath(string path)
        {
            // The name is returned unchanged, with no base folder put in front of it.
            return path;
        }

    }
}
