namespace Zennetia.GeoBase {
    public enum RenderMask {
        /// <summary>
        /// Each mask bit reuses a RenderMode bit, so a mask can be tested directly against a
        /// RenderMode value. Both is 3.
        /// </summary>
        None = (int) RenderMode.None,
        Primary = (int) RenderMode.PreMap,
        Overlay = (int) RenderMode.PreLabelling,
        Both = Primary | Overlay,
    }
}
