using System;
using Zennetia.Navigation.Event;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// Asks, through the event bus, for the driver's settings of one kind to be fetched again
    /// from the back office and stored, replacing the local values. The answer is a
    /// SyncDriverSettingsReply, or a RequestTimeout when none comes.
    /// </summary>
    public class SyncDriverSettingRequest : EventBusRequest
    {
        public enum SettingsType
        {
            ForceSyncRoutingSettings,
            ForceSyncVehicleSettings,
        }

        public SyncDriverSettingRequest(SettingsType type)
        {
            Type = type;
        }

        public SettingsType Type { get; }

        public Guid RequestId { get; } = Guid.NewGuid();
    }

    /// <summary>The settings were synchronised (Error null) or could not be (Error says why).</summary>
    public class SyncDriverSettingsReply : IEventBusReply
    {
        public SyncDriverSettingsReply(SyncDriverSettingRequest request, Exception error = null)
        {
            Request = request;
            Error = error;
        }

        public EventBusRequest Request { get; }

        public Exception Error { get; }

        public bool EndOfStream => true;
    }
}
