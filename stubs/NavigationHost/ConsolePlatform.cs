// Part of the console stand-in for the phone (see Program.cs): what the device gives the app.
// The storage folder is the one named at start; the shipped data (translations) is the folder
// of this program; there is one place the vehicle stands; the other apps are those named as
// installed (apps.txt in the storage folder, one package a line, and InstalledApps), and an app
// brought up is only noted (Launched).
using System;
using System.Collections.Generic;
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
            var apps = Path.Combine(storageFolder, "apps.txt");
            if (File.Exists(apps)) InstalledApps.UnionWith(File.ReadAllLines(apps));
            Location = location;
        }

        public string ResourcePath() => _storage;

        public string AuxillaryDataPath => AppContext.BaseDirectory;

        public string GetExternalSdCopyDataPath() => Path.Combine(_storage, "sdcard");

        public string ToDeviceDateFormat(DateTime dateTime) => dateTime.ToString("d", CultureInfo.CurrentCulture);

        public bool ShouldAppSleep() => false;

        public void SetStatusBarContentToLight() { }

        public void SetStatusBarContentToDark() { }

        /// <summary>The packages of the other apps on this device.</summary>
        public HashSet<string> InstalledApps { get; } = new HashSet<string>();

        /// <summary>The packages brought up, in order.</summary>
        public List<string> Launched { get; } = new List<string>();

        public bool IsInstalled(AppInfo appInfo) => IsInstalled(appInfo.PackageName);

        public bool IsInstalled(string packageName) => InstalledApps.Contains(packageName);

        public void Launch(AppInfo appInfo)
        {
            if (!IsInstalled(appInfo))
            {
                Console.WriteLine($"[no app {appInfo.PackageName} on this device]");
                return;
            }
            Launched.Add(appInfo.PackageName);
            Console.WriteLine($"[{appInfo.PackageName} brought up]");
        }

        /// <summary>Where the vehicle stands (LatLon.Empty: unknown).</summary>
        public LatLon Location { get; set; }
    }
}
