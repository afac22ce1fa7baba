using System;

namespace Zennetia.Navigation
{
    /// <summary>
    /// What the device gives the app: its folders, date format, sleep state and status bar.
    /// The host that starts the app implements it.
    /// </summary>
    public interface IPlatform
    {
        /// <summary>The app's private storage folder: database, preferences, logs.</summary>
        string ResourcePath();

        /// <summary>The read-only data shipped with the app: translations, overlays.</summary>
        string AuxillaryDataPath { get; }

        /// <summary>The copy-data folder on the external card.</summary>
        string GetExternalSdCopyDataPath();

        string ToDeviceDateFormat(DateTime dateTime);

        bool ShouldAppSleep();

        void SetStatusBarContentToLight();

        void SetStatusBarContentToDark();
    }
}
