/*
 * Receives four callbacks as directions build: appended, committed, uncommitted cleared and
 * completed.
 */
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Concurrency;

namespace Zennetia.GeoBase.Routing
{
	public interface IAsyncDirectionsHandler
	{
		void OnDirectionsAppended(AsyncDirectionsEventArgs args);
		void OnDirectionsCommitted(AsyncDirectionsEventArgs args);
		void OnDirectionsClearUncommitted(AsyncDirectionsEventArgs args);
		void OnDirectionsCompleted(AsyncDirectionsEventArgs args);
	}
}
