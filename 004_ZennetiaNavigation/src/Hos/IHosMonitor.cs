/*
 * Raises OnHosChanged with HosData, or OnHosUnavailable, and is controlled by Start and Stop, with
 * IsRunning showing its state. The interval and threshold are plain ints with no unit in their
 * type.
 */
using System;

namespace Zennetia.Navigation.Hos
{
    public interface IHosMonitor
    {
        event Action<HosData> OnHosChanged;
        event Action OnHosUnavailable;

        HosData HosData { get; set; }

        int ExpirationWatchInterval { get; set; }

        int ExpiredThreshold { get; set; }
        bool IsRunning { get; }

        string MessageKey { get; set; }

        void Start();

        void Stop();
    }
}
