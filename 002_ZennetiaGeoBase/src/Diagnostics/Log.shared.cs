/*
 * Static front for the program's logging: every method forwards to a single shared EventLogger,
 * and adding or removing a LogEvent handler attaches it to or detaches it from that logger's
 * event. The obsolete notification events adapt old string-based delegates to that event. Each
 * wraps the caller's delegate in a LogEventHandler that filters by LogType bits. Each wrapper is
 * kept in a per-event dictionary keyed by the caller's delegate, so a later remove can find and
 * detach the exact wrapper that was attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zennetia.GeoBase.Diagnostics
{
	public static class Log
	{
		/// <summary>
		/// Created once by the static initializer and used by every member, so all subscribers of
		/// LogEvent and of the obsolete events share one event source.
		/// </summary>
		private static readonly EventLogger _logger = new EventLogger();
		public static ILogger Logger => _logger;

		public static ILogger WithCategory(string category)
		{
			return _logger.WithCategory(category);
		}

		public static void LogException(Exception ex)
		{
			_logger.LogException(ex);
		}

		public static void LogException(Exception ex, string message, params object[] formatArgs)
		{
			_logger.LogException(ex, message, formatArgs);
		}

		public static void Trace(string message, params object[] formatArgs)
		{
			_logger.Trace(message, formatArgs);
		}

		public static void Debug(string message, params object[] formatArgs)
		{
			_logger.Debug(message, formatArgs);
		}

		public static void Info(string message, params object[] formatArgs)
		{
			_logger.Info(message, formatArgs);
		}

		public static void Incoming(string message, params object[] formatArgs)
		{
			_logger.Incoming(message, formatArgs);
		}

		public static void Outgoing(string message, params object[] formatArgs)
		{
			_logger.Outgoing(message, formatArgs);
		}

		public static void Warn(string message, params object[] formatArgs)
		{
			_logger.Warn(message, formatArgs);
		}

		public static void Error(string message, params object[] formatArgs)
		{
			_logger.Error(message, formatArgs);
		}

		/// <summary>
		/// Handlers are stored on the shared logger, not in this class, so they receive events
		/// raised by every logging method here.
		/// </summary>
		public static event LogEventHandler LogEvent
		{
			add => _logger.LogEvent += value;
			remove => _logger.LogEvent -= value;
		}

		#region Obsolete Stuff

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete]
		public delegate void LogDelegate(string message);

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete]
		public delegate void ExceptionLogDelegate(string message, Exception exception);

		/// <summary>
		/// One map per obsolete event. A handler added to VerboseNotification cannot be removed
		/// through StatusNotification, because each remove looks only in its own map.
		/// </summary>
		[Obsolete]
		static readonly Dictionary<LogDelegate, LogEventHandler> VerboseDelegateMap = new Dictionary<LogDelegate, LogEventHandler>();
		[Obsolete]
		static readonly Dictionary<LogDelegate, LogEventHandler> StatusDelegateMap = new Dictionary<LogDelegate, LogEventHandler>();
		[Obsolete]
		static readonly Dictionary<LogDelegate, LogEventHandler> WarningDelegateMap = new Dictionary<LogDelegate, LogEventHandler>();
		[Obsolete]
		static readonly Dictionary<LogDelegate, LogEventHandler> ErrorDelegateMap = new Dictionary<LogDelegate, LogEventHandler>();
		[Obsolete]
		static readonly Dictionary<ExceptionLogDelegate, LogEventHandler> ExceptionDelegateMap = new Dictionary<ExceptionLogDelegate, LogEventHandler>();

		/// <summary>
		/// Has the same meaning as LogEvent, but only Trace and Debug
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete]
		public static event LogDelegate VerboseNotification
		{
			add
			{
				// The lambda captures the caller's delegate. An event is forwarded when its
				// LogType shares at least one bit with Trace or Debug, and only the message text
				// is passed on.
				ObsoleteSubscribe(value, VerboseDelegateMap, ev =>
				{
					if ((ev.LogType & (LogType.Trace|LogType.Debug)) != 0)
						value(ev.Message);
				});
			}
			remove => ObsoleteUnsubscribe(value, VerboseDelegateMap);
		}

		/// <summary>
		/// Has the same meaning as LogEvent, but only Info
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete]
		public static event LogDelegate StatusNotification
		{
			add
			{
				ObsoleteSubscribe(value, StatusDelegateMap, ev =>
				{
					if ((ev.LogType & LogType.Info) != 0)
						value(ev.Message);
				});
			}
			remove => ObsoleteUnsubscribe(value, StatusDelegateMap);
		}

		/// <summary>
		/// Has the same meaning as LogEvent, but only Warn
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete]
		public static event LogDelegate WarningNotification
		{
			add
			{
				ObsoleteSubscribe(value, WarningDelegateMap, ev =>
				{
					if ((ev.LogType & LogType.Warn) != 0)
						value(ev.Message);
				});
			}
			remove => ObsoleteUnsubscribe(value, WarningDelegateMap);
		}

		/// <summary>
		/// Has the same meaning as LogEvent, but only Error without Exception
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete]
		public static event LogDelegate ErrorNotification
		{
			add
			{
				ObsoleteSubscribe(value, ErrorDelegateMap, ev =>
				{
					// The exception test splits errors between the two obsolete error events. An
					// Error with no exception reaches only ErrorNotification, and one with an
					// exception reaches only ExceptionNotification.
					if ((ev.LogType & LogType.Error) != 0 && ev.Exception == null)
						value(ev.Message);
				});
			}
			remove => ObsoleteUnsubscribe(value, ErrorDelegateMap);
		}

		/// <summary>
		/// Has the same meaning as LogEvent, but only Error with Exception
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete]
		public static event ExceptionLogDelegate ExceptionNotification
		{
			add
			{
				ObsoleteSubscribe(value, ExceptionDelegateMap, ev =>
				{
					if ((ev.LogType & LogType.Error) != 0 && ev.Exception != null)
						value(ev.Message, ev.Exception);
				});
			}
			remove => ObsoleteUnsubscribe(value, ExceptionDelegateMap);
		}

		/// <summary>
		/// The lock on the map keeps the map and the LogEvent subscription in step when callers
		/// subscribe from several threads. If the delegate is already a key, the call returns
		/// early. Subscribing it twice therefore attaches one wrapper, and a single remove detaches
		/// it.
		/// </summary>
		static void ObsoleteSubscribe<T1>(T1 value, Dictionary<T1, LogEventHandler> delMap, LogEventHandler handler)
		{
			lock (delMap)
			{
				if (delMap.ContainsKey(value)) return;
				delMap[value] = handler;
				LogEvent += handler;
			}
		}

		/// <summary>
		/// A delegate that was never subscribed, or was already removed, is not found by
		/// TryGetValue, so the call does nothing.
		/// </summary>
		static void ObsoleteUnsubscribe<T>(T value, Dictionary<T, LogEventHandler> delMap)
		{
			lock (delMap)
			{
				LogEventHandler del;
				if (!delMap.TryGetValue(value, out del)) return;
				delMap.Remove(value);
				LogEvent -= del;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete]
		public static void LogStatus(string msg, params object[] args) => Info(msg, args);

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete]
		public static void LogWarning(string msg, params object[] args) => Warn(msg, args);

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete]
		public static void LogError(string msg, params object[] args) => Error(msg, args);

		/// <summary>
		/// The parameters come in the order message, then exception, the reverse of the current
		/// overload, which this calls with no format arguments.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete]
		public static void LogException(string msg, Exception ex) => LogException(ex, msg);

		#endregion
	}
}
