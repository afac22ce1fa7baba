using System.Reactive.Concurrency;

namespace Zennetia.Navigation.Abstractions
{
    /// <summary>The schedulers the app's reactive pipelines run on; a test hands in its own.</summary>
    public interface IReactiveConcurrencyProvider
    {
        /// <summary>Where time-based operators (buffers, timers) run.</summary>
        IScheduler TimeBasedOperations { get; }
    }

    public class ReactiveConcurrencyProvider : IReactiveConcurrencyProvider
    {
        public IScheduler TimeBasedOperations => DefaultScheduler.Instance;
    }
}
