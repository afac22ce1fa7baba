/*
 * Holds the app's build and version identifiers as private string constants and exposes each one
 * through a read-only static property of the same meaning, so no value can change at run time.
 */
namespace Zennetia.Navigation.Helpers
{
	public static class ApplicationVersion
	{
		private const string __CurrentYear = "2023";
		private const string __SitesVersionNumber = "4.0.11";
		private const string __GeoBaseVersionNumber = "4.98.1-rc1815xe2da0fcf7b37";
		private const string __BranchName = "Release_Leaside";
		private const string __ChangesetNumber = "9c198451af8c856bc1c41e06d745c2df243858ea";
		private const string __BuildNumber = "72353";
		private const string __VersionNumber = "6.24.9";

		/// <summary>
		/// Other assemblies read these through property getters rather than the constants
		/// themselves, so they see this assembly's values and not copies inlined when they were
		/// compiled.
		/// </summary>
		public static string CurrentYear => __CurrentYear;
		public static string SitesVersionNumber => __SitesVersionNumber;
		public static string GeoBaseVersionNumber => __GeoBaseVersionNumber;
		public static string BranchName => __BranchName;
		public static string ChangesetNumber => __ChangesetNumber;
		public static string BuildNumber => __BuildNumber;

		public static string VersionNumber => __VersionNumber;
	}
}
