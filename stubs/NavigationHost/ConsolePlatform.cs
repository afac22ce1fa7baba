// Part of the console stand-in for the phone (see Program.cs): what the device gives the app.
// The storage folder is the one named at start; the shipped data (translations) is the folder
// of this program; there is one place the vehicle stands, and no other apps to hand over to.
using System;
using System.Globalization;
using System.IO;
using Zennetia.GeoBase;
using Zennetia.Navigation;
using Zennetia.Navigation.AppRequests;
using Zennetia.Navigation.Types;

namespace Zennetia.NavigationHost
{
    public class ConsolePlatform : IPlatform, IIntent, ILocationSource
    {
        readonly string _storage;

        public ConsolePlatform(string storageFolder, LatLon location)
        {
            _storage = storageFolder;
            Directory.CreateDirectory(storageFolder);
            Location = location;
        }

        public string ResourcePath() => _storage;

        public string AuxillaryDataPath => AppContext.BaseDirectory;

        public string GetExternalSdCopyDataPath() => Path.Combine(_storage, "sdcard");

        public string ToDeviceDateFormat(DateTime dateTime) => dateTime.ToString("d", CultureInfo.CurrentCulture);

        public bool ShouldAppSleep() => false;

        public void SetStatusBarContentToLight() { }

        public void SetStatusBarContentToDark() { }

        public bool IsInstalled(AppInfo appInfo) => false;

        public void Launch(AppInfo appInfo) => Console.WriteLine($"[no app {appInfo.PackageName} on this device]");

        /// <summary>Where the vehicle stands (LatLon.Empty: unknown).</summary>
        public LatLon Location { get; set; }
    }
}
