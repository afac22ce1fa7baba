/*
 * Reasons a route ended, kept as string constants rather than enum values.
 */
namespace Zennetia.Navigation.RouteReporting
{
    public static class RouteEndReason
    {
        public const string OOR = "OOR";
        public const string Canceled = "Canceled";
        public const string Completed = "Completed";
        public const string Other = "Other";
        public const string None = "";
    }
}
