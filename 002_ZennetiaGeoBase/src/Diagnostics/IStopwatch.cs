/*
 * Defines a stopwatch contract with start, stop, reset and elapsed time in several units.
 */
using System;

using Zennetia.GeoBase.Internal;
namespace Zennetia.GeoBase.Diagnostics
{
  
  [Unobfuscated]
  internal interface IStopwatch
  {
    void Start();
    void Stop();
    void Reset();

    bool IsRunning { get; }

    double ElapsedSeconds { get; }
    double ElapsedMilliseconds { get; }

    TimeSpan Elapsed { get; }
  }
}
