/*
 * Gets and saves one manifest record per DataManifestType.
 */
namespace Zennetia.Navigation.Data
{
    public interface IDataUpdateEventPersistence
    {
        DataManifestRecord GetDataManifest(DataManifestType manifestType);
        void Save(DataManifestRecord dataManifest, DataManifestType manifestType);
    }
}
