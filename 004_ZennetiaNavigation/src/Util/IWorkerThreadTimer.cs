/*
 * Declares a disposable timer that starts with an interval, changes it, stops, and raises Elapsed.
 */
using System;

namespace Zennetia.Navigation.Util
{
    public interface IWorkerThreadTimer : IDisposable
    {
        void Start(TimeSpan interval);
        void SetInterval(TimeSpan interval);
        void Stop();
        event EventHandler Elapsed;
        bool IsStarted();
    }
}
