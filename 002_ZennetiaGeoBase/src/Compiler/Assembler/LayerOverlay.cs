namespace Zennetia.GeoBase.Compiler.Assembler
{
    /// <summary>
    /// Compiled representation of a "LAYER OVERLAY" instruction.
    /// </summary>
    class LayerOverlay
    {
        /// <summary>
        /// Layer to be picked up and put on the target.
        /// </summary>
        public readonly int SourceLayer;
        /// <summary>
        /// Target layer that the overlay is composited onto.
        /// </summary>
        public readonly int TargetLayer;
        /// <summary>
        /// Alpha used when compositing the source layer onto the target.
        /// </summary>
        public readonly int Alpha;
        /// <summary>
        /// Render mode that this overlay belongs to.
        /// </summary>
        public readonly RenderMode Mode;

        /// <summary>
        /// Create a new overlay layer instance.
        /// </summary>
        public LayerOverlay(int sourceLayer, int targetLayer, int alpha, RenderMode mode)
        {
            SourceLayer = sourceLayer;
            TargetLayer = targetLayer;
            Alpha = alpha;
            Mode = mode;
        }
    }
}
