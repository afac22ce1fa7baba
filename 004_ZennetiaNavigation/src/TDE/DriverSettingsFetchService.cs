/*
 * Answers driver-settings requests by running one fetch at a time and publishing a
 * FetchDriverSettingsResponse on the event bus. When the fetched settings name a unit, the
 * response is held back while vehicle specs are requested over the bus with a 20-second timeout.
 * If a matching spec reply arrives, its vehicle fields are copied into the held settings before
 * posting. A timeout posts the held settings unchanged. Errors, missing settings, an empty unit id
 * or a failed spec request post the response at once. _currentOperation blocks new fetches until
 * one of these paths clears it.
 */
using System;
using System.Threading.Tasks;
using LanguageExt;
using static LanguageExt.Prelude;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Logging.Extensions;
using Zennetia.Navigation.Login;
using Zennetia.Navigation.Event.FetchDriverSettings;
using Zennetia.Navigation.Serialization;
using Zennetia.Navigation.VehicleSettings.Event;
using UnitsNet;

namespace Zennetia.Navigation.TDE
{
    public class DriverSettingsFetchService
    {
        private readonly IEventBus _eventBus;
        private readonly IFetchDriverSettingsOperation _fetcher;
        private readonly ILoginStatusProvider _loginStatusProvider;
        private readonly IPreferenceService _preferenceService;
        /// <summary>
        /// Some from the moment a fetch starts until its response is posted, which includes the
        /// spec lookup; while Some, new requests are dropped.
        /// </summary>
        private Option<Task<DriversSettings>> _currentOperation;
        /// <summary>
        /// Handle of the outstanding spec request, used to match replies and timeouts to it.
        /// </summary>
        private Option<RequestInfo> _requestFetchVehicleSpec;
        /// <summary>
        /// Response waiting for vehicle data; posted by the reply or timeout handler.
        /// </summary>
        private Option<FetchDriverSettingsResponse> _fetchDriverSettingsResponse;

        public DriverSettingsFetchService(IEventBus eventBus,
            IFetchDriverSettingsOperation fetcher,
            ILoginStatusProvider loginStatusProvider,
            IPreferenceService preferenceService)
        {
            _eventBus = eventBus;
            _fetcher = fetcher;
            _loginStatusProvider = loginStatusProvider;
            _preferenceService = preferenceService;

            // Registering with the bus is what routes events to the [Handle] methods below.
            _eventBus.Register(this);
        }

        [Handle]
        public void WhenFetchDriverSettingsArrives(FetchDriverSettings e)
        {
            // While a fetch is pending, the incoming request is dropped and gets no response of
            // its own.
            _currentOperation.Match(
                t =>
                {
                    "Ignoring a request since one is already pending.".Log();
                },
                () =>
                {
                    "Received a request, fetching.".Log();

                    // Starts the request
                    var task = _fetcher.FetchDriverSettingsAsync();
                    // Set before the continuation is attached, so a request arriving mid-fetch is
                    // ignored.
                    _currentOperation = task;

                    // The original request is passed on so the response can refer back to it.
                    task.ContinueWith(t => WhenTaskCompletes(e, t));
                });
        }

        private void WhenTaskCompletes(FetchDriverSettings forRequest, Task<DriversSettings> fetchOperation)
        {
            DriversSettings driverSettings = null;
            Exception error = null;

            try
            {
                // A cancelled task leaves both settings and error null, so it takes the
                // missing-settings branch below.
                if (fetchOperation.IsFaulted)
                    error = fetchOperation.Exception;
                else if (!fetchOperation.IsCanceled)
                    driverSettings = fetchOperation.Result;
            }
            catch (Exception e)
            {
                // Reading Result can throw, so that exception is reported in the response instead.
                error = e;
                Logger.LogException(e, LogSeverity.Warning);
            }

            FetchDriverSettingsResponse response = null;
            response = new FetchDriverSettingsResponse(forRequest, driverSettings, error);

            if (error != null)
            {
                _currentOperation = None;
                _eventBus.Post(response);
                return;
            }

            // Without a unit id there is no vehicle to look up, so the settings are posted as
            // fetched.
            if (driverSettings == null || string.IsNullOrWhiteSpace(driverSettings.UnitId))
            {
                _eventBus.Post(response);
                _currentOperation = None;
                return;
            }

            _fetchDriverSettingsResponse = response;

            try
            {
                // The answer comes back through WhenVehicleSpecComing or, after 20 seconds,
                // through Handle(RequestTimeout).
                _requestFetchVehicleSpec = _eventBus.Request(
                    new GetVehicleSpecsByVehicelD(driverSettings.UnitId),
                    TimeSpan.FromSeconds(20), this);
            }
            catch (Exception ex)
            {
                // If the request cannot be sent, the settings are posted without vehicle data.
                Logger.LogException(ex, LogSeverity.Warning);
                _eventBus.Post(response);
                _currentOperation = None;
            }
        }

        [Handle]
        public void WhenVehicleSpecComing(GetServerVehicleSettingsReply response)
        {
            // Runs only for a reply that matches the pending spec request; other replies are
            // ignored.
            EventBus.AreWeInterested(_requestFetchVehicleSpec, response, requestInfo =>
            {
                _requestFetchVehicleSpec = None;
                _currentOperation = None;
                _fetchDriverSettingsResponse.IfSome(driverSettingResponse =>
                {
                    var driverSetting = driverSettingResponse.Settings;
                    if (driverSetting != null)
                    {
                        driverSetting.VehicleType = response.VehicleType;
                        // Lengths are converted to centimetres, e.g. a width of 2.5 m is stored as
                        // 250.
                        driverSetting.VehicleWidthCm = response.VehicleWidth.Centimeters;
                        driverSetting.VehicleLengthCm = response.VehicleLength.Centimeters;
                        driverSetting.VehicleHeightCm = response.VehicleHeight.Centimeters;
                        // Weight is stored in kilograms.
                        driverSetting.GrossVehicleWeightKg = response.VehicleGrossWeight.Kilograms;
                        driverSetting.VehicleName = response.Tag;
                    }

                    // The held response object itself is posted, now with the vehicle data written
                    // into its Settings.
                    _eventBus.Post(driverSettingResponse);
                    _requestFetchVehicleSpec = None;
                    _fetchDriverSettingsResponse = None;
                });
            }, "Unspecified caller");
        }

        [Handle(LogEvents = true)]
        public void Handle(RequestTimeout evt)
        {
            EventBus.AreWeInterested(_requestFetchVehicleSpec, evt, requestInfo =>
            {
                // On timeout, the held settings are posted without vehicle data and all pending
                // state is cleared.
                _fetchDriverSettingsResponse.IfSome(x => _eventBus.Post(x));
                _requestFetchVehicleSpec = None;
                _fetchDriverSettingsResponse = None;
                _currentOperation = None;
            }, "Unspecified caller");
        }
    }
}
