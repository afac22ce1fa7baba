/*
 * Major and minor version, each an unsigned 16-bit number.
 */
namespace Zennetia.GeoBase.Internal
{
    [MakeNativeStruct("stringGBDVersion.h", "StringGBDVersion")]
    [Unobfuscated]
    public struct StringsGBDVersion
    {
        public ushort major;
        public ushort minor;
    }
}
