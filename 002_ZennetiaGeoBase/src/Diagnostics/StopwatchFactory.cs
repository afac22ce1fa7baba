/*
 * Chooses the performance-counter stopwatch on Windows, else the managed Stopwatch wrapper.
 */
namespace Zennetia.GeoBase.Diagnostics
{
  static class StopwatchFactory
  {
    internal static IStopwatch CreateStopwatch()
    {
      return PlatformUtils.OnWindows ? new NativeStopwatch() : new SystemStopwatch();
    }
  }
}
