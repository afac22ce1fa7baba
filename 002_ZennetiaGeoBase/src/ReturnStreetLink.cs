/*
 * Delegate type named ReturnLink natively, taking one street link's names, points, address ranges,
 * postcodes, id and extra data.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
    [DeclareNativeType("ReturnLink")]
    internal delegate void ReturnStreetLink(IntPtr name, int num_names, int flags,
      uint start_x, uint start_y, IntPtr points, int pt_cnt,
       	int z_start, int z_end, int lref, int ldelta, int rref, int rdelta, ulong linkid,
        IntPtr lzip, IntPtr rzip, int tznum, LinkExtraData extraData);
}
