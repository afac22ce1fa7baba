/*
 * Mask over RenderMode bits, where Both is 1 | 2, giving 3.
 */
namespace Zennetia.GeoBase {
    public enum RenderMask {
        None = RenderMode.None,
        Primary = RenderMode.PreMap,
        Overlay = RenderMode.PreLabelling,
        Both = Primary | Overlay,
    }
}
