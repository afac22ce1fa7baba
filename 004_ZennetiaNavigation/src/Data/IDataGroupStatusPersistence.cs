/*
 * Persists, by unique id, whether each data group is currently downloading.
 */
namespace Zennetia.Navigation.Data
{
    public interface IDataGroupStatusPersistence
    {
        void SetDataGroupIsDownloading(string dataGroupUniqueId);
    	void SetDataGroupNotDownloading(string dataGroupUniqueId);
    	bool IsDataGroupDownloading(string dataGroupUniqueId);
    }
}
