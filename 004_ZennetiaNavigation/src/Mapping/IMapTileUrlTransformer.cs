/*
 * Rewrites resource URLs and tile URLs against a server URL. Tile URLs also take dataset names,
 * two hashes and an auth version.
 */
namespace Zennetia.Navigation.Mapping
{
    public interface IMapTileUrlTransformer
    {
        string TransformResourceUrl(string url, string serverUrl);

        string TransformTileUrl(string url, string serverUrl, string[] datasetNames,
            string dataSetHash, string mapStylHash, AuthVersion authVersion);
    }
}
