/*
 * Memory-tracking entry points that record nothing: start and stop ignore the pointer, and the out
 * Dump yields null.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace Zennetia.GeoBase.GBDiagnostics
{
	static class MemoryTracker
	{
		public static void StartTracking(IntPtr ptr)
		{
		}

		public static void StopTracking(IntPtr ptr)
		{
		}

		public static void Dump(out KeyValuePair<IntPtr, string>[] output)
		{
			output = null;
		}

		public static void Dump()
		{
			Console.WriteLine("Memory tracking is disabled");
		}
	}
}
