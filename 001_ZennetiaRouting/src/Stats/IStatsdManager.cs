/*
 * Supplies a statsd timer for a metric name and extra particulars.
 */
namespace Zennetia.Routing.Stats
{
	public interface IStatsdManager {
		IStatsdTimer GetTimer(string metric, string particulars);
	}
}
