using System.Linq;
using LanguageExt;
using Zennetia.Navigation.Data;

namespace Zennetia.Navigation.Helpers
{
    public static class VersionInfo
    {
        /// <summary>The map data files of the manifest (only those installed, when asked), one after another.</summary>
        public static string GeoBaseFileNames(Option<IDataManager> dataManager, string separator, bool installedOnly)
        {
            return dataManager.Match(manager => string.Join(separator, manager.GetGeoBaseFileList()
                    .Where(file => !installedOnly || file.Status == DataDownloadStatus.Installed)
                    .Select(file => file.Filename)),
                () => string.Empty);
        }
    }
}
