/*
 * Adapts System.Diagnostics.Stopwatch to IStopwatch, including any interval still running.
 */
using System;
using System.Diagnostics;

namespace Zennetia.GeoBase.Diagnostics
{
  class SystemStopwatch : IStopwatch
  {
    readonly Stopwatch _stopwatch = new Stopwatch();

    public void Start()
    {
      _stopwatch.Start();
    }

    public void Stop()
    {
      _stopwatch.Stop();
    }

    public void Reset()
    {
      _stopwatch.Reset();
    }

    public bool IsRunning
    {
      get { return _stopwatch.IsRunning; }
    }

    public double ElapsedSeconds
    {
      // Derived from whole milliseconds, so 1234 ms reads as 1.234 s; Elapsed keeps full tick
      // precision.
      get { return _stopwatch.ElapsedMilliseconds/1000.0; }
    }

    public double ElapsedMilliseconds
    {
      get { return _stopwatch.ElapsedMilliseconds; }
    }

    public TimeSpan Elapsed
    {
      get { return _stopwatch.Elapsed; }
    }
  }
}
