/*
 * Measures elapsed time with the Windows performance counter, accumulating seconds across Start
 * and Stop pairs until Reset.
 */
using System;
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase.Diagnostics
{
  class NativeStopwatch : IStopwatch
  {
    readonly long _frequency;
    long _start;
    double _elapsedSeconds;

    const string PinvokeDll = "kernel32.dll";

    [DllImport(PinvokeDll, SetLastError = true)]
    static extern bool QueryPerformanceCounter(out long performanceCount);

    [DllImport(PinvokeDll)]
    static extern bool QueryPerformanceFrequency(out long frequency);

    public NativeStopwatch()
    {
      QueryPerformanceFrequency(out _frequency);
    }

    public void Start()
    {
      QueryPerformanceCounter(out _start);
    }

    public void Stop()
    {
      long now;
      QueryPerformanceCounter(out now);
      // Ticks divided by ticks per second give seconds: with frequency 10,000,000 and a span of
      // 25,000,000 ticks, 2.5 s is added; negative spans count as zero.
      _elapsedSeconds += (double) Math.Max(0, now - _start)/_frequency;
      _start = 0;
    }

    public void Reset()
    {
      _start = 0;
      _elapsedSeconds = 0;
    }

    public bool IsRunning
    {
      // A zero start value marks the stopped state, so the elapsed properties cover only finished
      // intervals.
      get { return _start != 0; }
    }

    public double ElapsedSeconds
    {
      get { return _elapsedSeconds; }
    }

    public double ElapsedMilliseconds
    {
      get { return _elapsedSeconds*1000; }
    }

    public TimeSpan Elapsed
    {
      get { return TimeSpan.FromSeconds(_elapsedSeconds); }
    }
  }
}
