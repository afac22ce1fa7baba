/*
 * Timer that runs the given action or function directly and returns its result without recording
 * any measurement.
 */
using System;

namespace Zennetia.Routing.Stats
{
    internal class NullTimer : IStatsdTimer
    {
        public void Time(Action action)
        {
            action();
        }

        public T Time<T>(Func<T> func)
        {
            return func();
        }
    }
}
