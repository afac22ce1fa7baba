/*
 * Provides no-op timing hooks; Begin and End calls are compiled away unless PERFORMANCE_GAUGE is
 * defined.
 */
using System.Diagnostics;

namespace Zennetia.GeoBase.Diagnostics
{
  class PerformanceGauge
  {
    [Conditional("PERFORMANCE_GAUGE")]
    public static void Begin(string name)
    {}

    [Conditional("PERFORMANCE_GAUGE")]
    public static void End(string name)
    {}

    public static void WriteToDisk()
    {}
  }
}
