/*
 * Plain holders for allocator statistics: page and allocator counts per allocator type, kept both
 * as current usage and as high-water marks.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Internal
{
	public class InternalMemoryInfo
	{
		public IList<AllocatorUsageInfo> AllocatorUsage;
		public IList<AllocatorUsageInfo> AllocatorUsageHighwater;
	}

	public class AllocatorUsageInfo
	{
		public AllocatorType Type;
		public int PageCount;
		public int AllocatorCount;
	}
}
