using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading;
using LanguageExt;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Event
{
    /// <summary>
    /// The app's event bus. A registered listener receives each posted event in every [Handle]
    /// method whose single parameter type the event is assignable to; delivery happens on the
    /// posting thread, in registration order. Observers from ListenTo see the same events.
    /// </summary>
    public class EventBus : IEventBus
    {
        readonly object _lock = new object();
        readonly List<Listener> _listeners = new List<Listener>();
        readonly Subject<object> _stream = new Subject<object>();
        readonly Dictionary<Guid, Timer> _pendingRequests = new Dictionary<Guid, Timer>();
        /// <summary>
        /// Fully qualified because LanguageExt, imported here, also has a HashSet.
        /// </summary>
        readonly System.Collections.Generic.HashSet<Timer> _scheduled = new System.Collections.Generic.HashSet<Timer>();

        class Listener
        {
            public object Target;
            public (MethodInfo Method, Type EventType, bool Log)[] Handlers;
        }

        public void Register(object listener)
        {
            // Reflection runs outside the lock. Marked methods without exactly one parameter are
            // ignored, and non-public handlers count.
            var handlers = listener.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(m => (Method: m, Attribute: m.GetCustomAttribute<HandleAttribute>(), Parameters: m.GetParameters()))
                .Where(h => h.Attribute != null && h.Parameters.Length == 1)
                .Select(h => (h.Method, h.Parameters[0].ParameterType, h.Attribute.LogEvents))
                .ToArray();
            lock (_lock)
            {
                // Registering the same object twice is a no-op, so each handler gets an event
                // once.
                if (_listeners.Any(l => ReferenceEquals(l.Target, listener))) return;
                _listeners.Add(new Listener { Target = listener, Handlers = handlers });
            }
        }

        public void Unregister(object listener)
        {
            lock (_lock) _listeners.RemoveAll(l => ReferenceEquals(l.Target, listener));
        }

        public void Unregister(Type listener)
        {
            // Removes every listener that is an instance of the type or a subtype.
            lock (_lock) _listeners.RemoveAll(l => listener.IsInstanceOfType(l.Target));
        }

        public void Post<TEvent>(TEvent message) where TEvent : class
        {
            // The reply that ends a stream stops its request's timer before delivery, so no
            // RequestTimeout follows it.
            if (message is IEventBusReply reply && reply.EndOfStream && reply.Request != null)
            {
                EndRequest(reply.Request.RequestId);
            }

            Listener[] listeners;
            // Delivery works on a snapshot, so handlers may register or unregister meanwhile. One
            // removed mid-post still gets this event.
            lock (_lock) listeners = _listeners.ToArray();
            var eventType = message.GetType();
            foreach (var listener in listeners)
            {
                // One event can reach several handlers of a listener, for example one for its base
                // type and one for its exact type.
                foreach (var handler in listener.Handlers.Where(h => h.EventType.IsAssignableFrom(eventType)))
                {
                    if (handler.Log) Logger.Log($"{eventType.Name} -> {listener.Target.GetType().Name}.{handler.Method.Name}");
                    // A throwing handler is logged, and the remaining handlers and the stream
                    // still get the event.
                    try
                    {
                        handler.Method.Invoke(listener.Target, new object[] { message });
                    }
                    catch (TargetInvocationException e)
                    {
                        Logger.LogException(e.InnerException, LogSeverity.Error, $"Handler {listener.Target.GetType().Name}.{handler.Method.Name} failed on {eventType.Name}.");
                    }
                }
            }
            // Stream observers see the event only after every registered listener.
            _stream.OnNext(message);
        }

        public IObservable<TEvent> ListenTo<TEvent>(object listener) where TEvent : class => _stream.OfType<TEvent>();

        public IObservable<object> ListenToType(Type type, object listener) => _stream.Where(type.IsInstanceOfType);

        public int CountSchedulerInPool
        {
            // Counts one-shot and periodic timers plus requests still awaiting their reply.
            get { lock (_lock) return _scheduled.Count + _pendingRequests.Count; }
        }

        /// <summary>
        /// Posts the request; unless a reply that ends its stream is posted within the timeout, a
        /// RequestTimeout for it follows.
        /// </summary>
        public RequestInfo Request<TEvent>(TEvent req, TimeSpan timeout, object sender) where TEvent : class, EventBusRequest
        {
            var info = new RequestInfo(req, sender, DateTime.UtcNow + timeout);
            lock (_lock)
            {
                // The timeout and an ending reply race through EndRequest. Only the first to
                // remove the entry acts.
                _pendingRequests[req.RequestId] = new Timer(_ =>
                {
                    if (EndRequest(req.RequestId)) Post(new RequestTimeout(req));
                }, null, timeout, Timeout.InfiniteTimeSpan);
            }
            // Posted after the timer is stored, so a reply posted during this delivery finds the
            // request pending and ends it.
            Post(req);
            return info;
        }

        bool EndRequest(Guid requestId)
        {
            lock (_lock)
            {
                // False once the request has already ended by reply or timeout. The later one then
                // does nothing.
                if (!_pendingRequests.TryGetValue(requestId, out var timer)) return false;
                _pendingRequests.Remove(requestId);
                timer.Dispose();
                return true;
            }
        }

        public void ScheduleOnce<TEvent>(TEvent anEvent, TimeSpan delay, bool log = false) where TEvent : class
        {
            // Declared first so the callback can remove and dispose its own timer.
            Timer timer = null;
            // Created unstarted and started only after being added, so the callback's removal
            // cannot come before the add.
            timer = new Timer(_ =>
            {
                lock (_lock) _scheduled.Remove(timer);
                timer.Dispose();
                if (log) Logger.Log($"Scheduled {anEvent.GetType().Name} is due.");
                Post(anEvent);
            });
            lock (_lock) _scheduled.Add(timer);
            timer.Change(delay, Timeout.InfiniteTimeSpan);
        }

        public IDisposable ScheduleAtFixedRate<TEvent>(TEvent anEvent, TimeSpan initialDelay, TimeSpan period) where TEvent : class
        {
            // Posts on timer threads. A delivery slower than the period can overlap the next.
            var timer = new Timer(_ => Post(anEvent));
            lock (_lock) _scheduled.Add(timer);
            timer.Change(initialDelay, period);
            // Disposing stops the timer and drops it from the count.
            return new Cancellation(() =>
            {
                lock (_lock) _scheduled.Remove(timer);
                timer.Dispose();
            });
        }

        /// <summary>
        /// Runs the action when the reply answers the request still awaited; otherwise nothing.
        /// </summary>
        public static void AreWeInterested(Option<RequestInfo> awaited, IEventBusReply reply, Action<RequestInfo> action)
        {
            awaited.IfSome(info =>
            {
                // A null reply, or one without a request, is ignored.
                if (reply?.Request != null && info.Request.RequestId == reply.Request.RequestId) action(info);
            });
        }

        /// <summary>As above; the caller's name is for the log.</summary>
        public static void AreWeInterested(Option<RequestInfo> awaited, IEventBusReply reply, Action<RequestInfo> action, string caller)
        {
            AreWeInterested(awaited, reply, action);
        }

        class Cancellation : IDisposable
        {
            Action _cancel;
            public Cancellation(Action cancel) { _cancel = cancel; }
            /// <summary>
            /// Exchange makes Dispose run the cancel at most once, even when called twice or from
            /// two threads.
            /// </summary>
            public void Dispose() { Interlocked.Exchange(ref _cancel, null)?.Invoke(); }
        }
    }
}
