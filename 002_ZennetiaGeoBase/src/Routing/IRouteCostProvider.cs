/*
 * Gives a cost or time between two stop indices, and stops worker threads.
 */
using System;

namespace Zennetia.GeoBase.Routing
{
	internal interface IRouteCostProvider
	{
		double GetCostTime(DateTime currentTime, int fromStop, int toStop, CostTime mode,
			TrafficMode trafficMode);

		void StopWorkerThreads();
	}
}
