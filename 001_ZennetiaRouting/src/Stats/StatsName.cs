/*
 * Metric name prefixes: a base plus client, server and backend names, such as
 * central_routing_service.client.
 */
namespace Zennetia.Routing.Stats
{
	public static class StatsName
	{
		public const string BaseStatsName = "central_routing_service";
		public const string ClientStatsName = BaseStatsName + ".client";
		public const string ServerStatsName = BaseStatsName + ".server";
		public const string BackendStatsName = BaseStatsName + ".backend";
	}
}
