/*
 * Interfaces for counters, gauges and timed actions; they have no access modifier, so all three
 * are internal.
 */
using System;

namespace Zennetia.GeoBase.Util
{
    interface IPerformanceCounter
    {
        void Increment();
        void Decrement();
    }

    interface IPerformanceGauge
    {
        void Report(long value);
    }

    interface IPerformanceTimer
    {
        void Time(Action task);
    }
}
