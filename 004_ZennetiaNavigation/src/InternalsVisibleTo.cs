using System.Runtime.CompilerServices;

// The tests open the settings sections, whose panels and pages are internal.
[assembly: InternalsVisibleTo("Zennetia.Tests")]
