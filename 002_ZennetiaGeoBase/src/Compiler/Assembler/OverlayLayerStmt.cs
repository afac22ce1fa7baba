/*
 * Emits a five-word overlay-layer instruction and rejects overlays whose render modes decrease
 * within one program list. The Emitter's suffix check calls ReportBadSuffixLocation when an
 * overlay is not at the end.
 */
using System;
using System.Collections;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Compiler.Assembler
{
    internal class OverlayLayerStmt : Statement
    {
        public int Source;
        public int Target;
        public int Alpha;
        public RenderMode Mode;

        /// <summary>
        /// Per thread, and reset whenever a different program list is emitted, so the order check covers one compilation only.
        /// </summary>
        [ThreadStatic]
        static RenderMode _previousRenderMode;

        /// <summary>
        /// Compared by reference to tell whether Emit is still writing the same program list.
        /// </summary>
        [ThreadStatic]
        static ArrayList _previousProg;

        public override int SizeInWords
        {
            get { return 5; }
        }

        public override void Emit(ArrayList prog)
        {
            if (!ReferenceEquals(prog, _previousProg))
            {
                _previousRenderMode = default(RenderMode);
                _previousProg = prog;
            }
            // Equal modes may repeat; only a mode lower than the previous one is an error.
            if (_previousRenderMode > Mode)
                throw new InvalidCamFileException("OVERLAY LAYER statements must appear in RenderMode order");

            _previousRenderMode = Mode;
            prog.Add((int) OpCodes.overlayLayer);
            prog.Add(Source);
            prog.Add(Target);
            prog.Add(Alpha);
            prog.Add((int) Mode);
        }

        /// <summary>
        /// Throws instead of returning, so any misplaced overlay ends compilation.
        /// </summary>
        public override void ReportBadSuffixLocation()
        {
            throw new InvalidCamFileException("OVERLAY LAYER statements must appear at the end of the cam file");
        }
    }
}
