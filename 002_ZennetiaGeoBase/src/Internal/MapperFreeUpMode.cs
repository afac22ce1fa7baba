/*
 * Two modes for freeing mapper memory: clean up VM or not.
 */
namespace Zennetia.GeoBase.Internal
{
    [MakeNativeEnum("mapper_free_up_mode_gen.h", "MapperFreeUpMode", "")]
    internal enum MapperFreeUpMode
    {
        CleanUpVM,
        DontCleanUpVM
    }
}
