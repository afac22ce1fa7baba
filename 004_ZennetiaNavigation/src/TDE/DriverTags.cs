using System;
using System.Linq;

namespace Zennetia.Navigation.TDE
{
    /// <summary>
    /// The tags the back office gives a driver, kept in the preferences as one comma-separated
    /// string. The "developer" tag unlocks the developer settings.
    /// </summary>
    public static class DriverTags
    {
        public const string DeveloperTag = "developer";

        public static string[] GetTags(string tagString) =>
            (tagString ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToArray();

        public static string ToTagString(string[] tags) => string.Join(",", tags ?? new string[0]);

        public static void StoreTags(string[] tags) => Preferences.Set(Preferences.DriverTags, ToTagString(tags));

        public static bool IsDeveloper =>
            GetTags(Preferences.Get<string>(Preferences.DriverTags)).Contains(DeveloperTag, StringComparer.OrdinalIgnoreCase);
    }
}
