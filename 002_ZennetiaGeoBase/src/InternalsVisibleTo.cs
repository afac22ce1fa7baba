using System.Runtime.CompilerServices;

// The tests start licensed jobs behind GeoBaseLicense, which is internal.
[assembly: InternalsVisibleTo("Zennetia.Tests")]
