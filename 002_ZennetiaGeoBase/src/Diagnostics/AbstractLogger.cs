/*
 * Builds loggers as chains of decorators: each wrapper adjusts or filters a LogEntry and hands it
 * to the logger it wraps, ending in a sink such as EventLogger or NullLogger. The convenience
 * methods on AbstractLogger create entries through LogEntry factories and route them into
 * WriteEntry, so subclasses implement only that method. Category and request wrappers stamp fields
 * only where the entry lacks them, while PropertyLogger replaces the property list. CaptureLog
 * collects entries raised through a LogEvent event into a list.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Diagnostics
{
  /// <exclude/>
  public abstract class AbstractLogger:ILogger
  {
    public abstract void WriteEntry(LogEntry entry);

    public virtual ILogger WithCategory(string category)
    {
      return new CategoryLogger(category, this);
    }

    public virtual ILogger WithRequest(string requestId, RequestStringDelegate req)
    {
      return new RequestLogger(requestId, req, RequestLoggerMode.Normal, this);
    }

    internal virtual ILogger WithProperties(List<Pair<string, object>> properties)
    {
      return new PropertyLogger(properties, this);
    }

    public void LogException(Exception ex)
    {
      WriteEntry(LogEntry.LogException(ex));
    }

    public void LogException(Exception ex, string message, params object[] formatArgs)
    {
      WriteEntry(LogEntry.LogException(ex, message, formatArgs));
    }

    public void Trace(string message, params object[] formatArgs)
    {
      WriteEntry(LogEntry.Trace(message, formatArgs));
    }

    public void Debug(string message, params object[] formatArgs)
    {
      WriteEntry(LogEntry.Debug(message, formatArgs));
    }

    public void Info(string message, params object[] formatArgs)
    {
      WriteEntry(LogEntry.Info(message, formatArgs));
    }

    public void Incoming(string message, params object[] formatArgs)
    {
      WriteEntry(LogEntry.Incoming(message, formatArgs));
    }

    public void Outgoing(string message, params object[] formatArgs)
    {
      WriteEntry(LogEntry.Outgoing(message, formatArgs));
    }

    public void Warn(string message, params object[] formatArgs)
    {
      WriteEntry(LogEntry.Warn(message, formatArgs));
    }

    public void Error(string message, params object[] formatArgs)
    {
      WriteEntry(LogEntry.Error(message, formatArgs));
    }
  }

  internal class PropertyLogger : AbstractLogger
  {
    private readonly List<Pair<string, object>> _namedProperties;
    private readonly AbstractLogger _parent;

    /// <exclude/>
    public PropertyLogger(List<Pair<string, object>> namedProperties, AbstractLogger parent)
    {
      _namedProperties = namedProperties;
      _parent = parent;
    }

    public override void WriteEntry(LogEntry entry)
    {
      if (_namedProperties != null)
      {
        // Replaces rather than merges any properties already on the entry.
        entry.NamedProperties = _namedProperties;
      }
      _parent.WriteEntry(entry);
    }
  }

  /// <exclude/>
  public class NullLogger:AbstractLogger
  {
    public override void WriteEntry(LogEntry entry)
    {
    }
  }

  /// <exclude />
  public class EventLogger : AbstractLogger
  {
    public override void WriteEntry(LogEntry entry)
    {
      // Copying the delegate first keeps a concurrent unsubscribe between the null test and the
      // call from invoking null.
      var log = LogEvent;
      if (log != null)
        log(entry);
    }

    public event LogEventHandler LogEvent = null;
  }

  internal class CategoryLogger : AbstractLogger
  {
    ILogger Parent;
    string Category;
    internal CategoryLogger(string category, ILogger parent)
    {
      Parent = parent;
      Category = category;
    }

    public override void WriteEntry(LogEntry entry)
    {
      // Because only a null category is filled, the outermost wrapper wins:
      // log.WithCategory("A").WithCategory("B") stamps entries with B.
      if ((entry.Category == null)) entry.Category = Category;
      Parent.WriteEntry(entry);
    }
  }

  internal class RequestLogger : AbstractLogger
  {
    ILogger Parent;
    string RequestId;
    string RequestString;
    RequestLoggerMode Mode;

    internal RequestLogger(string requestId, RequestStringDelegate req, RequestLoggerMode mode, ILogger parent)
    {
      Parent = parent;
      RequestId = requestId;
      // The request string is evaluated once, eagerly, and reused for every entry this logger
      // stamps.
      RequestString = req();
      Mode = mode;
      // Logs the request itself as an Incoming entry; it passes through WriteEntry below, so
      // Parent and Mode must already be set.
      Incoming(RequestString);
    }

    public override void WriteEntry(LogEntry entry)
    {
      // In ExceptionOnly mode entries are dropped until the first one carrying the Error flag;
      // from then on the logger stays in Normal mode and passes everything.
      if (Mode == RequestLoggerMode.ExceptionOnly && (entry.LogType & LogType.Error) != 0) Mode = RequestLoggerMode.Normal;
      if (Mode == RequestLoggerMode.Normal)
      {
        if ((entry.RequestId == null)) entry.RequestId = RequestId;
        if ((entry.RequestString == null)) entry.RequestString = RequestString;
        Parent.WriteEntry(entry);
      }
    }
  }

  [Internal.Unobfuscated]
  internal class RequestSubstringFilter : AbstractLogger
  {
    ILogger Parent;
    string Filter;
    internal RequestSubstringFilter(string filter, ILogger parent)
    {
      Parent = parent;
      Filter = filter;
    }

    public override void WriteEntry(LogEntry entry)
    {
      // Entries with a null RequestString are dropped; a null filter drops every entry.
      if (Filter != null && entry.RequestString != null && entry.RequestString.IndexOf(Filter) >= 0)
        Parent.WriteEntry(entry);
    }
  }

  [Internal.Unobfuscated]
  internal class LogTypeFilter : AbstractLogger
  {
    ILogger Parent;
    internal LogType Filter { get; set; }
    internal LogTypeFilter(LogType filter, ILogger parent)
    {
      Parent = parent;
      Filter = filter;
    }

    public override void WriteEntry(LogEntry entry)
    {
      // LogType is a flag set: an entry passes when it shares any bit with Filter, so a mask
      // combining Warn and Error lets both through, and a zero mask blocks all.
      if ((entry.LogType & Filter) != 0)
        Parent.WriteEntry(entry);
    }
  }

  [Internal.Unobfuscated]
  internal class PredicateFilter : AbstractLogger
  {
    ILogger Parent;
    Predicate<LogEntry> Predicate;
    internal PredicateFilter(Predicate<LogEntry> predicate, ILogger parent)
    {
      Parent = parent;
      Predicate = predicate;
    }

    public override void WriteEntry(LogEntry entry)
    {
      if (Predicate(entry))
        Parent.WriteEntry(entry);
    }
  }

  internal class CompositeLog : AbstractLogger
  {
    public List<ILogger> Loggers { get; private set; }

    internal CompositeLog(params ILogger[] loggers)
    {
      Loggers = new List<ILogger>(loggers);
    }

    public override void WriteEntry(LogEntry entry)
    {
      foreach (var child in Loggers)
      {
        child.WriteEntry(entry);
      }
    }

    public override ILogger WithRequest(string requestId, RequestStringDelegate req)
    {
      // Each child builds a RequestLogger that calls the delegate in its constructor; routing them
      // through one shared LazyInstance lets them read the same request string instead of each
      // calling req.
      var reqLazy = new LazyInstance<string>(() => req());
      RequestStringDelegate reqLazyDel = () => reqLazy.Object;
      return new CompositeLog(Loggers.ConvertAll(log => log.WithRequest(requestId, reqLazyDel)).ToArray());
    }
  }

  /// <summary>
  /// Captures log entries and provide them back upon request.
  /// </summary>
  public class CaptureLog : IDisposable
  {
    private LogEventHandler _logDel;
    private List<LogEntry> _entries;
    public CaptureLog()
    {
      _entries = new List<LogEntry>();
      // Entries accumulate until Dispose detaches the handler; Entries exposes this same list, not
      // a copy.
      _logDel = entry => _entries.Add(entry);
      Log.LogEvent += _logDel;
    }

    internal CaptureLog(EventLogger log)
    {
      _entries = new List<LogEntry>();
      _logDel = entry => _entries.Add(entry);

      log.LogEvent += _logDel;
    }

    public IList<LogEntry> Entries
    {
      get { return _entries; }
    }

    public void Dispose()
    {
      Log.LogEvent -= _logDel;
    }
  }
}
