/*
 * Declares a typed publish/subscribe bus. Events are class instances sent with Post and received
 * as IObservable streams tied to a listener object, with timed delivery through ScheduleOnce and
 * ScheduleAtFixedRate.
 */
using System;

namespace Zennetia.Navigation.Event
{
    public interface EventBusRequest
    {
        Guid RequestId { get; }
    }

    public interface IEventBus
    {
        IObservable<TEvent> ListenTo<TEvent>(object listener) where TEvent : class;

        void Post<TEvent>(TEvent message) where TEvent : class;

        IObservable<object> ListenToType(Type type, object listener);


        int CountSchedulerInPool { get; }

        void Register(object listener);

        /// <summary>
        /// An argument typed as Type binds to this overload; the same value typed as object binds
        /// to the overload below.
        /// </summary>
        void Unregister(Type listener);

        void Unregister(object listener);

        /// <summary>
        /// Accepts only types that implement EventBusRequest, which supplies the RequestId Guid.
        /// </summary>
        RequestInfo Request<TEvent>(TEvent req, TimeSpan timeout, object sender) where TEvent : class, EventBusRequest;

        void ScheduleOnce<TEvent>(TEvent anEvent, TimeSpan delay, bool log = false) where TEvent : class;

        IDisposable ScheduleAtFixedRate<TEvent>(TEvent anEvent, TimeSpan initialDelay, TimeSpan period) where TEvent : class;
    }

    public interface IEventBusReply
    {
        EventBusRequest Request { get; }

        bool EndOfStream { get; }
    }
}
