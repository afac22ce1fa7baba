using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Routing
{
	// The constraints the native router reports.
	internal partial class NativeRouting
	{
		/// <summary>The constraints of a native constraint list, as managed objects.</summary>
		internal static List<ConstraintLinks> MarshalConstraints(IntPtr constraints)
		{
			throw new NotImplementedException("issue 8");
		}
	}
}
