using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// The licence checks in front of GeoBase's licensed features. Each check throws
	/// InvalidLicenseException unless a licence grants the feature; this build holds no licence,
	/// so every check refuses.
	/// </summary>
	internal static class GeoBaseLicense
	{
		static void Check(string feature)
		{
			throw new InvalidLicenseException("The GeoBase licence does not grant " + feature + ".");
		}

		public static void CheckCanQuery() { Check("data queries"); }
		public static void CheckCanGeoCode() { Check("geocoding"); }
		public static void CheckCanRoute() { Check("routing"); }
		public static void CheckCanUseAccessPaths() { Check("access paths"); }
		public static void CheckCanUseGeofences() { Check("geofences"); }
		public static void CheckCanUseRouteFitting() { Check("route fitting"); }
		public static void CheckCanUseRouteMatrices() { Check("route matrices"); }
		public static void CheckCanUseRouteTimeWindows() { Check("route time windows"); }
		public static void CheckCanUseTraffic() { Check("traffic"); }
		public static void CheckCanUseTransactional() { Check("transactional repositories"); }
		public static void CheckCanUseTruckAttributes() { Check("truck attributes"); }
		public static void CheckCanUseTurnPenalties() { Check("turn penalties"); }
		public static void CheckIsGeoStreamClient() { Check("use as a GeoStream client"); }
	}
}
