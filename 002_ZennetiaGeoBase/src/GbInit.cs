/*
 * Sets up the managed layer at startup: Initialize rethrows and logs any error the native side
 * recorded, then compares the managed and native versions, runs further setup, and gives the
 * native code this assembly's directory. A version mismatch is not thrown; it is stored in
 * Settings.LoadError.
 */
using System;
using System.IO;
using System.Reflection;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	[Unobfuscated]
	abstract class GbInit
	{
		/// <summary>
		/// Read in CheckVersion to name the native file in the mismatch exception.
		/// </summary>
		internal static String nativePath;

		public static void CheckVersion()
		{
			String managedFileName = GetManagedName();
			UInt32 managedVersion = GetManagedVersion();
			UInt32 nativeVersion = GBInterop.GeoBaseGetVersion();

			if (managedVersion != nativeVersion)
				Settings.LoadError = new VersionMismatchException(managedFileName, nativePath, managedVersion, nativeVersion);
		}

		private static String GetManagedName()
		{
			String name = Assembly.GetExecutingAssembly().GetName().Name;
			name += ".dll";
			return name;
		}

		internal static UInt32 GetManagedVersion()
		{
			UInt32 managedVersion;
			Version version = Assembly.GetExecutingAssembly().GetName().Version;

			unchecked
			{
                managedVersion = (UInt32)((version.Major << 24) + (version.Minor << 16) + (version.Build << 8) + version.Revision);
			}
			return managedVersion;
		}

		[Unobfuscated]
		public static void Initialize()
		{
			try
			{
			GBInterop.RethrowStartupError();
			}
			catch (Exception ex)
			{
				Log.LogException(ex, "A fatal exception occurred during GeoBase initialization.");
				// Rethrowing stops initialization before the version check and the later setup
				// steps.
				throw;
			}
			CheckVersion();
			GBMarshalHelper.InitStackExtractor();
			DebugLog.SetLogSetFromRegistry();
			Postcoder.InitPostcodeSplitter();
		    // When the managed code is a plugin, the defaut GetBasePath will be incorrect, so we need to tell the native code
		    // where to find the DLLs. For non-plugin situations, this is redundant, but harmless
		    string codeBase = typeof(Settings).Assembly.CodeBase;
		    // Without a code base, the native path is left unset.
		    if (!String.IsNullOrEmpty(codeBase))
		        GBInterop.SetGeoBaseNetPath(Path.GetDirectoryName(new Uri(codeBase).LocalPath));
		}
	}
}
