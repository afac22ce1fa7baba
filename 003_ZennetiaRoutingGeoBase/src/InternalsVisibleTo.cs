using System.Runtime.CompilerServices;

// Most marshallers are internal; the tests reach them.
[assembly: InternalsVisibleTo("Zennetia.Tests")]
