/*
 * Builds the list of RegionViewModel items from the data manager's map data manifest bundle and
 * downloads a newer manifest on request. DownloadManifest creates a downloader through the
 * factory; with a customer name it first tries a suffixed URL and, on error, falls back once to
 * the base URL. HandleDataManifestResponse runs on the invoker and applies a valid new manifest,
 * asking through Confirm first if one already exists. It then rebuilds the list and raises
 * DataManifestDownloadCompleted. The constructor shows the stored bundle immediately and registers
 * this instance on the event bus.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.Views;
using Xamarin.Forms;
using ZennetiaRoadDataStreamingService.MapDataManager;
using Zennetia.Navigation.Colors;

namespace Zennetia.Navigation.ViewModels
{
    public class RegionListViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised once per finished request, except a failed customer-specific attempt that starts
        /// the fallback. When confirmation is asked, it is raised after the user answers, whichever
        /// the choice.
        /// </summary>
        public event Action<AsyncCompletedEventArgs<string>> DataManifestDownloadCompleted;

        public static string StatusChangedTimePropertyName = "StatusChangedTime";
        public static string DataSizePropertyName = "DataSize";
        public DateTime StatusChangedTime { get; set; }

        public Action<LocalizableConfirmConfig> Confirm { get; set; }

        /// <summary>
        /// Evaluated against the bundle last stored by InitDataInfo.
        /// </summary>
        public bool AllowCellularDownload => _dataManager.AllowCellularDownload(_dataManifestBundle);

        /// <summary>
        /// Each DownloadManifest call asks this factory for a fresh downloader, so a different
        /// implementation can be supplied before downloading.
        /// </summary>
        public Func<IDataManifestDownloader> DataManifestDownloaderFactory { get; set; } =
            () => new DataManifestDownloader();

        IDataManifestDownloader _dataManifestDownloader;
        INetworkStatusMonitor _networkStatusMonitor;
        bool _isWiFiConnected;
        bool _isCellularConnected;
        private string _manifestUrl;
        /// <summary>
        /// False while a customer-specific attempt may still fall back; true once the base URL has
        /// been requested.
        /// </summary>
        bool _retryDone;
        private IInvoker _threadInvoker;
        private readonly IDataManager _dataManager;
        private readonly IEventBus _eventBus;
        private readonly IPlatform _platform;
        private string _errorMessage = string.Empty;
        private string _groupName;
        public const string ErrorMessagePropertyName = "ErrorMessage";
        public const string IsErrorMessageVisiblePropertyName = "IsErrorMessageVisible";

        public RegionListViewModel(IInvoker threadInvoker, IDataManager dataManager, Action<LocalizableConfirmConfig> confirm, IPlatform platform, IEventBus eventBus, string groupName = "GROUP_NORTH_AMERICA")
        {
            _eventBus = eventBus;
            _platform = platform;
            Confirm = confirm;
            _dataManager = dataManager;
            _groupName = groupName;
            // The monitor is optional; when present, the connection flags are read once here.
            if ((this._dataManager.NetworkStatusMonitor != null))
            {
                this._networkStatusMonitor = this._dataManager.NetworkStatusMonitor;
                _isWiFiConnected = NetworkStatusMonitor.IsWifiConnection;
                _isCellularConnected = NetworkStatusMonitor.IsCellularConnection;
            }

            _threadInvoker = threadInvoker;
            // Shows whatever manifest is already stored without waiting for a download.
            var manifestBundle = _dataManager.GetBundleForType(DataManifestType.MapDataManifestType);
            InitDataInfo(manifestBundle);


            // Clears any registration for this type before registering this instance.
            _eventBus.Unregister(typeof(RegionListViewModel));
            _eventBus.Register(this);
        }

        ObservableCollection<RegionViewModel> _models = new ObservableCollection<RegionViewModel>();

        Dictionary<string, DataFileViewModel> _dataFileViewModels = new Dictionary<string, DataFileViewModel>();

        public ObservableCollection<RegionViewModel> RegionInfo
        {
            get
            {
                return _models;
            }
            set
            {
                _models = value;
            }
        }

        /// <summary>
        /// For example, manifest "base" and customername "abc" request "base-abc" with _retryDone
        /// false. An error then retries "base" once. With no customer name, the base URL is
        /// requested and no retry follows. Each call subscribes the handler to the new downloader.
        /// </summary>
        public void DownloadManifest(string manifest, string customername = "")
        {
            _manifestUrl = manifest;
            _dataManifestDownloader = DataManifestDownloaderFactory();
            _dataManifestDownloader.OnDataManifestDownloadCompleted += HandleDataManifestResponse;
            if (string.IsNullOrEmpty(customername))
            {
                _retryDone = true;
                _dataManifestDownloader.Download(_manifestUrl);
            }
            else
            {
                _retryDone = false;
                _dataManifestDownloader.Download(string.Join("-", _manifestUrl, customername));
            }
        }

        /// <summary>
        /// Dropping the reference also means Cleanup will not unsubscribe from a cancelled
        /// downloader.
        /// </summary>
        public void CancelDownloadManifest()
        {
            if (_dataManifestDownloader != null)
            {
                _dataManifestDownloader.Cancel();
                _dataManifestDownloader = null;
            }
        }

        private DataManifestBundle _dataManifestBundle;

        /// <summary>
        /// Marshalled to the invoker because it rebuilds the bound region list and may show a
        /// confirmation.
        /// </summary>
        void HandleDataManifestResponse(AsyncCompletedEventArgs<String> response)
        {
            _threadInvoker.Run(() =>
            {
                //In the case of an offline call back this thing may be null
                _dataManifestDownloader = null;

                // Defaults to raising the completion event. That covers cancellations, errors
                // after the fallback, and manifests the data manager rejects as invalid or not
                // new.
                var updatedManifest = true;
                if (!response.Cancelled && response.Error != null)
                {
                    Logger.Log(response.Error.Message);

                    // Calling DownloadManifest without a customer name sets _retryDone, so there
                    // is at most one fallback. The event is held back for the failed first
                    // attempt.
                    if (!_retryDone)
                    {
                        DownloadManifest(_manifestUrl);
                        updatedManifest = false;
                    }
                }
                else if (!response.Cancelled && response.Error == null && _dataManager.IsValidAndNew(response.Result, DataManifestType.MapDataManifestType))
                {
                    // With no manifest stored yet, the new one is applied without asking.
                    if (_dataManager.GetBundleForType(DataManifestType.MapDataManifestType).Manifest == null)
                    {
                        ProcessNewManifest(response);
                    }
                    else
                    {
                        updatedManifest = false;
                        // The event fires from the callback after the answer, so a confirmed
                        // update has already rebuilt the list when listeners hear of it.
                        Confirm(new LocalizableConfirmConfig
                        {
                            Message = "map/data/confirm_update_manifest",
                            OnAction = (confirmed) =>
                            {
                                if (confirmed)
                                {
                                    ProcessNewManifest(response);
                                }

                                FireDownloadComplete(response);
                            },
                            OkText = "map/data/update_manifest",
                            CancelText = "phrase/go_back"
                        });
                    }
                }

                if (updatedManifest)
                {
                    FireDownloadComplete(response);
                }
            });
        }

        void FireDownloadComplete(AsyncCompletedEventArgs<string> response)
        {
            DataManifestDownloadCompleted?.Invoke(response);
        }

        void ProcessNewManifest(AsyncCompletedEventArgs<string> response)
        {
            // The list is rebuilt only when the data manager accepts the response.
            if (_dataManager.HandleDataManifestResponse(response.Result, DataManifestType.MapDataManifestType))
            {
                var manifestBundle = _dataManager.GetBundleForType(DataManifestType.MapDataManifestType);

                InitDataInfo(manifestBundle);
            }
        }

        /// <summary>
        /// Pushes the scheme to this model and to every region row.
        /// </summary>
        public void UpdateColors(IColorScheme colorScheme)
        {
            CurrentPalette = colorScheme;
            foreach (var model in _models)
            {
                model.CurrentPalette = colorScheme;
            }
        }

        public string ErrorMessage
        {
            // Stores a translation key and returns its translation; IsErrorMessageVisible tests
            // the translated text.
            get { return Platform.Translate(_errorMessage); }
            set
            {
                SetProperty(ref _errorMessage, value, ErrorMessagePropertyName);
                OnPropertyChanged(IsErrorMessageVisiblePropertyName);
            }
        }

        public bool IsErrorMessageVisible { get { return !string.IsNullOrWhiteSpace(ErrorMessage); } }

        void Clear()
        {
            _models.Clear();
        }

        /// <summary>
        /// A null bundle leaves the list and stored bundle unchanged. Otherwise the list is
        /// replaced, regions with blank names are skipped, and a present manifest is saved before
        /// the bundle is stored.
        /// </summary>
        void InitDataInfo(DataManifestBundle dataManifestBundle)
        {
            if (dataManifestBundle != null)
            {
                Clear();
                foreach (var regionEntry in dataManifestBundle.RegionList)
                {
                    if (!string.IsNullOrWhiteSpace(regionEntry.Region.Name))
                    {
                        var model = new RegionViewModel(regionEntry, dataManifestBundle, _dataManager, _platform);
                        _models.Add(model);
                    }
                }

                if (dataManifestBundle.Manifest != null)
                {
                    _dataManager.SaveMapDataManifest(dataManifestBundle.Manifest);
                }

                _dataManifestBundle = dataManifestBundle;
            }
        }

        /// <summary>
        /// Unsubscribing the live downloader keeps a late response from reaching this model after
        /// its list is cleared.
        /// </summary>
        public void Cleanup()
        {
            if (this._networkStatusMonitor != null)
            {
                this._networkStatusMonitor = null;
            }

            if (this._dataManifestDownloader != null)
            {
                this._dataManifestDownloader.OnDataManifestDownloadCompleted -= HandleDataManifestResponse;
                this._dataManifestDownloader = null;
            }

            this.Clear();
        }


    }
}
