/*
 * Gathers string identifiers for UI views and controls as public constants.
 */
namespace Zennetia.Navigation.Helpers
{
    /// <summary>
    /// Each value is a const, so it is copied into calling assemblies at compile time. A changed
    /// value reaches them only after they are rebuilt.
    /// </summary>
    public static class StyleIDs
    {
        public const string GuidanceView = "Guidance View";

        public const string LocationOverview = "Location Overview";

        public const string GoToRouteOverview = "Go To Route Overview";

        public const string Password = "Password";

        public const string Username = "Username";

        public const string Login = "Login";

        public const string RememberMe = "Remember me";

        public const string Menu = "Menu";

        public const string Close = "Close";

        public const string MapPage = "Map Page";

        public const string SearchView = "Search View";

        public const string GoToGuidanceView = "Go To Guidance View";

        public const string RouteOverview = "Route Overview";

        public const string Dropdown = "Dropdown";

        /// <summary>
        /// Unlike the others, this value is lower case.
        /// </summary>
        public const string SearchBar = "search bar";

        public const string Suggestion = "Suggestion";

        public const string ResumeDialog = "Resume Dialog";
    }
}
