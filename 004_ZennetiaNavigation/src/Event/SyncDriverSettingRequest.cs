using System;

namespace Zennetia.Navigation.Event
{
    /// <summary>
    /// Asks for the driver's settings to be fetched from the back office and written into the
    /// preferences (all of them, or forced for the vehicle or routing part); a
    /// SyncDriverSettingsReply follows.
    /// </summary>
    public class SyncDriverSettingRequest : EventBusRequest
    {
        public enum SettingsType
        {
            All,
            ForceSyncVehicleSettings,
            ForceSyncRoutingSettings
        }

        public SyncDriverSettingRequest(SettingsType type)
        {
            Type = type;
        }

        public Guid RequestId { get; } = Guid.NewGuid();

        public SettingsType Type { get; }
    }

    /// <summary>The settings sync is done; Error tells why it failed, null when it worked.</summary>
    public class SyncDriverSettingsReply : IEventBusReply
    {
        public SyncDriverSettingsReply(EventBusRequest request, Exception error)
        {
            Request = request;
            Error = error;
        }

        public EventBusRequest Request { get; }

        public Exception Error { get; }

        public bool EndOfStream => true;
    }
}
