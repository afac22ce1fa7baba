/*
 * A byte position and length, each limited to 0 through 255.
 */
#region Using Directives

using System;


#endregion

namespace Zennetia.GeoBase.Internal
{
    [Unobfuscated]
    [MakeNativeStruct("posLenPair.h", "posLenPair")]
    public struct PosLenPair
    {
        #region Byte Properties

        public byte pos;
        public byte len;

        #endregion
    }
}
