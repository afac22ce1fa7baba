/*
 * Two raw pointers describing an 8-bit image: pixel bits and palette.
 */
using System;

namespace Zennetia.GeoBase.ImageUtils.ImageCompressor
{
    struct Bitmap8Bpp
    {
        public IntPtr imageBits;
        public IntPtr paletteBits;
    }
}
