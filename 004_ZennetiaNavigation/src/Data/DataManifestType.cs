/*
 * Manifest kinds with explicit values, where 0 is named Unused.
 */
namespace Zennetia.Navigation.Data
{
    public enum DataManifestType
    {
        Unused = 0,
        MapDataManifestType = 1,
        RoadEditsManifestType = 2
    }
}
