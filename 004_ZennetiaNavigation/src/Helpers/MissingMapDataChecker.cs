/*
 * Checks in the background whether installed map data covers the current GPS position and the
 * optional destination, and warns the user if it does not. CheckForMissingMapData runs both checks
 * as parallel tasks, then posts a RequiredMapAvailableForOnboard event on the event bus: true when
 * both are covered, otherwise false. In the false case it builds the message with
 * NoMapDataPresentDialogConfigFactory and shows a confirm dialog. Confirming opens the map data
 * page through the invoker. Each check counts as covered when the reverse geocoder returns a
 * result for the position.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LanguageExt;
using Zennetia.GeoBase;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.Views;

namespace Zennetia.Navigation.Helpers
{
	public class MissingMapDataChecker
	{
		private readonly IDataManager _dataManager;
		private readonly IInvoker _invoker;
		private readonly INavigationManager _navigationManager;
		private readonly ITranslator _translator;
		private readonly IReverseGeoCoder _reverseGeocoder;

		/// <summary>
		/// Holds the most recently shown dialog.
		/// </summary>
		private UserDialog _userDialog;
		private readonly IEventBus _eventBus;

		public MissingMapDataChecker(IDataManager dataManager, ITranslator translator, INavigationManager navigatonManager, IInvoker invoker, IReverseGeoCoder reverseGeocoder, IEventBus eventBus)
		{
			_dataManager = dataManager;
			_navigationManager = navigatonManager;
			_translator = translator;
			_invoker = invoker;
			_reverseGeocoder = reverseGeocoder;
			_eventBus = eventBus;
		}

		public void CheckForMissingMapData(Option<NavSite> destination)
		{
			// Returns at once; all checking and any dialog happen on thread pool tasks.
			Task.Run(delegate
			{
				var mapDataPresentForStartLocationTask = CheckForStartLocationMapDataAsync();
				var mapDataPresentForDestinationTask = CheckForDestinationMapDataAsync(destination);

				Task.WhenAll(mapDataPresentForStartLocationTask, mapDataPresentForDestinationTask).ContinueWith(delegate(Task<bool[]> parent)
				{
					// Result order follows the argument order of WhenAll: start location first,
					// destination second.
					bool hasCurrentLocation = parent.Result[0];
					bool hasDestination = parent.Result[1];
					// Tells the factory whether to word the message as "no map at all" or as which
					// location lacks data.
					bool isAnyMapDataInstalled = _dataManager.IsAnyMapDataInstalled();

					if (hasCurrentLocation && hasDestination)
					{
						// Both locations covered: only the positive event is posted and no dialog
						// appears.
						_eventBus.Post(new RequiredMapAvailableForOnboard(true));
						return;
					}

					_eventBus.Post(new RequiredMapAvailableForOnboard(false));

					var factory = new NoMapDataPresentDialogConfigFactory(_translator)
					{
						HasAnyMapData = isAnyMapDataInstalled,
						HasCurrentLocationData = hasCurrentLocation,
						HasDestinationData = hasDestination
					};

					try
					{
						var confirmConfig = factory.Create();
						var localizableConfig = new LocalizableConfirmConfig()
						{
							Message = confirmConfig.Message,
							OkText = confirmConfig.OkText,
							CancelText = confirmConfig.CancelText,
							Title = confirmConfig.Title,
							OnAction = result =>
							{
								if (result)
								{
									// Only the OK choice navigates; cancel just closes the dialog.
									_invoker.Run(() => App.SetPage("phrase/map_data"));
								}
							}
						};

						_userDialog = new UserDialog(localizableConfig);
						_userDialog.Show();
					}
					catch (InvalidOperationException exception)
					{
						// The factory throws only when both locations have data, which the early
						// return above already rules out.
						Logger.LogException(exception, LogSeverity.Warning, "'Impossible' case reached for NoMapDataPresentDialogConfigFactory.");
					}
				});
			}).ContinueWith(delegate(Task t)
			{
				// Runs only when the outer delegate faults; the exception is flattened so nested
				// aggregate exceptions are logged together.
				Logger.LogException(t.Exception.Flatten(), LogSeverity.Warning, "Checking for missing map data.");
			}, TaskContinuationOptions.OnlyOnFaulted);
		}

		private Task<bool> CheckForStartLocationMapDataAsync()
		{
			return Task.Run(delegate
			{
				var startLocation = _navigationManager.Gps.Position.location;
				return _reverseGeocoder.ReverseGeoCode(startLocation) != null
					|| !_navigationManager.Gps.Position.HasFix; // There is no position we can check. We don't want to irritate the user. Don't show the warning.
			});
		}

		private Task<bool> CheckForDestinationMapDataAsync(Option<NavSite> destination)
		{
			// With no destination the check completes at once as true, so a missing destination
			// never triggers the warning.
			return destination.Match(someDestination => Task.Run(() => _reverseGeocoder.ReverseGeoCode(someDestination.Position) != null)
				, () => Task.FromResult(true));
		}
	}
}
