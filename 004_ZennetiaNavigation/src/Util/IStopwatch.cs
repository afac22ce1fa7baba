/*
 * Abstracts stopwatch timing: start, restart, and read the elapsed time span.
 */
using System;

namespace Zennetia.Navigation.Util
{
    public interface IStopwatch
    {
        TimeSpan Elapsed { get; }

        void Start();

        void Restart();
    }
}
