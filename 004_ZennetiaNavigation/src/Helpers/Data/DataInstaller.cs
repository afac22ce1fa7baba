/*
 * Installs map data that has already been downloaded, pausing map rendering and navigation around
 * the install. InstallPendingData returns early when the data manager reports nothing ready.
 * Otherwise it turns rendering off and suspends the navigation manager, then installs. Whether the
 * install succeeds or throws, it restores the earlier rendering state and resumes navigation.
 */
using Zennetia.GeoBase.Navigation;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Views.External;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Helpers.Data
{

	public class DataInstaller : IDataInstaller
	{
		private readonly IMapView _map;
		private readonly IDataManager _dataManager;
		private readonly INavigationManager _navigationManager;

		public DataInstaller(IMapView map, IDataManager dataManager, INavigationManager navigationManager)
		{
			_map = map;
			_dataManager = dataManager;
			_navigationManager = navigationManager;
		}

		public void InstallPendingData()
		{
			if (!_dataManager.HasMapDataReadyToBeInstalled())
			{
				Logger.Log("No pending map data to install.");
				return;
			}

			Logger.Log("Attempting to install downloaded data.");
			// Captured before rendering is switched off, so the finally block restores the earlier
			// state instead of always turning rendering back on.
			bool mapIsRendering = _map.IsRendering;
			try
			{
				_map.IsRendering = false;
				_navigationManager.Suspend();
				Logger.Log($"Suspended map and NavigationManager. Map was rendering? {mapIsRendering}");
				_dataManager.InstallData();
				Logger.Log("Successfully installed data.");
			}
			catch (System.Exception exception)
			{
				// Any install failure is logged as a warning and swallowed, so callers get no
				// exception and cannot tell success from failure.
				Logger.LogException(exception, LogSeverity.Warning, "Attempting to automatically update data.");
			}
			finally
			{
				// Runs on both success and failure, so navigation is never left suspended after an
				// attempt.
				_map.IsRendering = mapIsRendering;
				_navigationManager.Unsuspend();
				Logger.Log("Restored NavigationManager and map rendering.");
			}
		}
	}
}
