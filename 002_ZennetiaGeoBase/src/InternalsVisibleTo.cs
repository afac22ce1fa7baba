using System.Runtime.CompilerServices;

// The tests start licensed jobs behind GeoBaseLicense, which is internal.
[assembly: InternalsVisibleTo("Zennetia.Tests")]
// The fleet server stand-in answers GeoStream calls with GeoBase's local code, behind its licence checks.
[assembly: InternalsVisibleTo("FleetServer")]
