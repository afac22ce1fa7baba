/*
 * Measurement system for output, with Unknown as the zero default.
 */
namespace Zennetia.Routing
{
	public enum UnitSystem
	{
		Unknown = 0,
		Metric = 1,
		Imperial = 2,
	}
}
