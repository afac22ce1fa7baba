/*
 * Position and length of the prefix, typBef, typAft and suffix within a name, each a byte
 * PosLenPair.
 */
namespace Zennetia.GeoBase.Internal
{
    [Unobfuscated]
    [MakeNativeStruct("moreNameInfo.h", "MoreNameInfo")]
    public struct MoreNameInformation
    {
        [CustomNativeType("posLenPair")]
        public PosLenPair prefix;
        [CustomNativeType("posLenPair")]
        public PosLenPair typBef;
        [CustomNativeType("posLenPair")]
        public PosLenPair typAft;
        [CustomNativeType("posLenPair")]
        public PosLenPair suffix;
    }
}
