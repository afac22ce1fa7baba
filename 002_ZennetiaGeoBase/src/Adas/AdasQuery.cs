using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Indexes;
namespace Zennetia.GeoBase.Adas
{
	public static class AdasQuery
	{
		public static AdasInfo[] QueryLink(ulong linkid)
		{
		
			// Built up by the callback, one entry per record the B-tree query reports for this
			// link.
			List<AdasInfo> adas = new List<AdasInfo>();
			var result = new BTreeResult((btree, data, obj) =>
			{
				// Record layout: a 2-byte count, then count entries of 12 bytes each (an 8-byte
				// location and a 4-byte slope). That is why the offsets below are 2 + 12*i and 10
				// + 12*i.
				var count = (ushort)Marshal.ReadInt16(data);

				var locations = new ulong[count];
				var slopedata = new float[count];

				
				for (int i = 0; i < count; i++)
				{
					locations[i] = (ulong)Marshal.ReadInt64(data, 2 + 12 * i);
					// This data should be signed, we have no support for that
					// so we do it manually to preserver the sign.
					var slopeInt = Marshal.ReadInt32(data, 10 + 12 * i);

					// The stored value is shifted by 180 and scaled by 1000. For example, 185500
					// gives 5.5 and 175000 gives -5.
					slopedata[i] = slopeInt / 1000.0f - 180;

				}
				adas.Add(new AdasInfo(linkid, locations, slopedata));
			});

			// The tree is read from "adas.gbd". An empty array comes back if the query reports no
			// record for the link.
			var btree = new BTree("adas.gbd");
			btree.Query(linkid, result, null);
			return adas.ToArray();
		}
	} 
}
