using System;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.ViewModels
{
    /// <summary>
    /// One data file on the map data pages: what is on the device, what a download would bring,
    /// and the download's status, progress, time left and last error, kept up to date from the
    /// file entry on the UI thread.
    /// </summary>
    public class DataFileViewModel : BaseViewModel
    {
        public const string RemainingTimePropertyName = nameof(RemainingTime);
        public const string AmountDownloadedPropertyName = nameof(AmountDownloaded);

        readonly DataFileEntry _entry;
        readonly IInvoker _invoker;
        DateTime _transferStarted;
        long _transferStartBytes;

        public DataFileViewModel(DataFileEntry entry, IInvoker invoker)
        {
            _entry = entry;
            _invoker = invoker;
            _entry.StatusChanged += OnStatusChanged;
            // Notifications go through the invoker, so bound views update on the UI thread
            // whatever thread the entry reports from.
            _entry.ProgressChanged += (sender, args) => _invoker.Run(() =>
            {
                OnPropertyChanged(nameof(ProgressPercentage));
                OnPropertyChanged(AmountDownloadedPropertyName);
                OnPropertyChanged(RemainingTimePropertyName);
            });
            _entry.VersionStatusChanged += () => _invoker.Run(Refresh);
        }

        void OnStatusChanged(DataFileEntry entry, DataDownloadStatus status)
        {
            if (status == DataDownloadStatus.Downloading)
            {
                // The rate should count only this transfer, so the clock and the byte count are
                // taken when downloading begins; bytes already present are left out.
                _transferStarted = DateTime.UtcNow;
                _transferStartBytes = entry.SizeDownloaded;
            }
            _invoker.Run(Refresh);
        }

        void Refresh()
        {
            // This list must name every property a status or version change can affect. A new
            // dependent property has to be added here, or it will go stale.
            foreach (var name in new[] { nameof(IsInstalledMarkerVisible), nameof(DataInfoOfDataOnDevice), nameof(DataInfoOfDataOnDeviceIsVisible),
                                         nameof(DataInfoOfUpdates), nameof(IsDataInfoOfUpdatesVisible), nameof(DownloadStatus), nameof(IsDownloadStatusVisible),
                                         nameof(LastError), nameof(LastErrorVisible), nameof(ProgressPercentage), AmountDownloadedPropertyName, RemainingTimePropertyName })
                OnPropertyChanged(name);
        }

        /// <summary>
        /// The filename is used when the description is null, empty or only whitespace.
        /// </summary>
        public string Description => string.IsNullOrWhiteSpace(_entry.DataFile.Description) ? _entry.DataFile.Filename : _entry.DataFile.Description;

        public bool IsInstalledMarkerVisible => _entry.IsUpToDate();

        public bool DataInfoOfDataOnDeviceIsVisible => _entry.HasDataInstalled();

        public string DataInfoOfDataOnDevice => string.Format(Platform.Translate("map/data/on_device"), Util.Util.FriendlyDataSize(_entry.SizeOfDataOnDevice()));

        public bool IsDataInfoOfUpdatesVisible => !_entry.IsUpToDate();

        public string DataInfoOfUpdates => string.Format(Platform.Translate("map/data/to_download"), Util.Util.FriendlyDataSize(_entry.Size()));

        /// <summary>
        /// Only Init and Installed hide the status; every other status shows it.
        /// </summary>
        public bool IsDownloadStatusVisible => _entry.Status != DataDownloadStatus.Init && _entry.Status != DataDownloadStatus.Installed;

        /// <summary>
        /// The key is built from the enum name, so each status needs its own
        /// "map/data/status/&lt;name&gt;" translation.
        /// </summary>
        public string DownloadStatus => Platform.Translate("map/data/status/" + _entry.Status);

        public double ProgressPercentage => _entry.ProgressPercentage;

        public string AmountDownloaded => $"{Util.Util.FriendlyDataSize(_entry.SizeDownloaded)} / {Util.Util.FriendlyDataSize(_entry.Size())}";

        /// <summary>The time the rest of the download takes at the speed it has had; empty while not downloading.</summary>
        public string RemainingTime
        {
            get
            {
                var elapsed = DateTime.UtcNow - _transferStarted;
                var done = _entry.SizeDownloaded - _transferStartBytes;
                // No estimate is given until bytes have arrived since the start, which also keeps
                // the division below away from zero.
                if (_entry.Status != DataDownloadStatus.Downloading || done <= 0 || elapsed.TotalSeconds <= 0) return string.Empty;
                // The rate is bytes since the start over the seconds elapsed. For example, 20 MB
                // in 40 s is 0.5 MB/s, so 30 MB left takes 60 s.
                var left = TimeSpan.FromSeconds((_entry.Size() - _entry.SizeDownloaded) / (done / elapsed.TotalSeconds));
                // Rounded up to whole minutes: 61 s shows as 2.
                return string.Format(Platform.Translate("map/data/time_left"), Math.Ceiling(left.TotalMinutes));
            }
        }

        public bool LastErrorVisible => !string.IsNullOrEmpty(_entry.ErrorMessage);

        public string LastError => Platform.Translate(_entry.ErrorMessage ?? string.Empty);
    }
}
