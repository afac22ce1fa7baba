/*
 * Adapts System.Diagnostics.Stopwatch to IStopwatch, exposing elapsed time plus Start, which
 * resumes counting, and Restart, which zeroes and starts again.
 */
using System;
using System.Diagnostics;

namespace Zennetia.Navigation.Util
{
    public class Stopwatch2 : IStopwatch
    {
        private Stopwatch _stopwatch = new Stopwatch();

        public TimeSpan Elapsed => _stopwatch.Elapsed;

        public void Start()
        {
            _stopwatch.Start();
        }

        public void Restart()
        {
            _stopwatch.Restart();
        }
    }
}
