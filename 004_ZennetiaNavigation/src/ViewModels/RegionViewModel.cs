/*
 * Wraps one region entry of the map data manifest for display in the region list. The description
 * comes from the region's display label through the platform, and the size comes from the entry,
 * shown in readable form by DataInfoSummary. The bundle and data manager are kept to answer
 * AllowCellularDownload. ErrorMessage stores a translation key and re-raises its visibility flag.
 */
using System.ComponentModel;
using Zennetia.Navigation.Components.Common.SmallTreeView;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.Util;
using Xamarin.Forms;
using Zennetia.Navigation.Colors;

namespace Zennetia.Navigation.ViewModels
{
    public class RegionViewModel : BaseViewModel
    {
        private IDataManager _dataManager;
        private readonly IPlatform _platform;
        private DataManifestBundle _dataManifestBundle;

        public static string DescriptionPropertyName = "Description";
        public static string DataInfoSummaryPropertyName = "DataInfoSummary";
        public static string DataSizePropertyName = "DataSize";
        public const string ErrorMessagePropertyName = "ErrorMessage";
        public const string IsErrorMessageVisiblePropertyName = "IsErrorMessageVisible";

        public DataManifestBundle DataManifestBundle
        {
            get
            {
                return this._dataManifestBundle;
            }

            set
            {
                this._dataManifestBundle = value;
            }
        }

        /// <summary>
        /// Evaluated against the bundle given to the constructor or assigned later through
        /// DataManifestBundle.
        /// </summary>
        public bool AllowCellularDownload => _dataManager.AllowCellularDownload(_dataManifestBundle);
        private string _errorMessage = string.Empty;

        public RegionEntry RegionEntry
        {
            get
            {
                return this._regionEntry;
            }

            private set
            {
                this._regionEntry = value;
            }
        }

        public RegionViewModel(RegionEntry regionEntry, DataManifestBundle dataManifestBundle, IDataManager dataManager, IPlatform platform)
        {
            _platform = platform;
            this._dataManifestBundle = dataManifestBundle;
            this._dataManager = dataManager;
            // The private setter means the entry is fixed once the model is built.
            this.RegionEntry = regionEntry;
        }

        /// <summary>
        /// Raises only DataInfoSummary; Description and DataSize are not re-announced.
        /// </summary>
        void RefreshUI()
        {
            OnPropertyChanged(DataInfoSummaryPropertyName);
        }

        public string ErrorMessage
        {
            get { return Platform.Translate(_errorMessage); }
            set
            {
                SetProperty(ref _errorMessage, value, ErrorMessagePropertyName);
                // Re-raises the visibility flag, since it is computed from the translated message.
                OnPropertyChanged(IsErrorMessageVisiblePropertyName);
            }
        }

        public bool IsErrorMessageVisible { get { return !string.IsNullOrWhiteSpace(ErrorMessage); } }

        private RegionEntry _regionEntry;

        public string Description
        {
            get
            {
                // Requires a region on the entry; RegionListViewModel creates rows only for
                // regions with a non-blank name.
                return _regionEntry.Region.DisplayLabel(_platform);
            }
        }

        public string DataInfoSummary
        {
            get
            {
                // Formats the byte count from DataSize through Util.FriendlyDataSize for display.
                return Util.Util.FriendlyDataSize(DataSize);
            }
        }

        public long DataSize => (long)_regionEntry.DataSize;

        /// <summary>
        /// Refreshes only the summary through RefreshUI.
        /// </summary>
        void OnVersionStatusChanged()
        {
            RefreshUI();
        }
    }
}
