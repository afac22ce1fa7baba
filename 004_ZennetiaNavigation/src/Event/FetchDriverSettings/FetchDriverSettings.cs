using System;
using Zennetia.Navigation.TDE;
using Zennetia.Navigation.Types;

namespace Zennetia.Navigation.Event.FetchDriverSettings
{
    /// <summary>
    /// Asks, over the event bus, for the driver's settings from the back office; the answer is a
    /// FetchDriverSettingsResponse naming this request.
    /// </summary>
    public class FetchDriverSettings : EventBusRequest
    {
        public FetchDriverSettings(DriverSettingFetchType fetchType)
        {
            FetchType = fetchType;
        }

        public Guid RequestId { get; } = Guid.NewGuid();

        public DriverSettingFetchType FetchType { get; }
    }

    /// <summary>The driver's settings as fetched (with the vehicle's), or why they could not be.</summary>
    public class FetchDriverSettingsResponse : IEventBusReply
    {
        public FetchDriverSettingsResponse(FetchDriverSettings request, DriversSettings settings, Exception error)
        {
            Request = request;
            Settings = settings;
            Error = error;
        }

        public EventBusRequest Request { get; }

        public DriversSettings Settings { get; }

        public Exception Error { get; }

        public bool EndOfStream => true;
    }
}
