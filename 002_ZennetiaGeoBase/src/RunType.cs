/*
 * Run outcomes; Finished is 0, so it is the default.
 */
namespace Zennetia.GeoBase {
    internal enum RunType {
        Finished = 0,
        Step = 1,
        Break = 2,
    }
}
