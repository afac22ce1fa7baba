/*
 * Represents one log record and renders it as text. Static factories create an entry of a given
 * type and format its message, while the constructor stamps UTC time and the current managed
 * thread id. Decorators then fill category, request and property fields through internal setters.
 * ToString combines a header with GetLogBody and GetExceptionString, which format the message,
 * named properties and exception chain.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;

#pragma warning disable 1591

namespace Zennetia.GeoBase.Diagnostics
{
  /// <exclude/>
  public class LogEntry
  {
    internal LogEntry(LogType type)
    {
      LogType = type;
      Time = DateTime.UtcNow;
      ManagedThreadId = Thread.CurrentThread.ManagedThreadId;
    }

    internal static LogEntry LogException(Exception ex)
    {
      return new LogEntry(LogType.Error) {Exception = ex};
    }

    internal static LogEntry LogException(Exception ex, string message, params object[] formatArgs)
    {
      return new LogEntry(LogType.Error) {Exception = ex, Message = Format(message, formatArgs)};
    }

    internal static LogEntry Trace(string message, params object[] formatArgs)
    {
      return new LogEntry(LogType.Trace) {Message = Format(message, formatArgs)};
    }

    internal static LogEntry Debug(string message, params object[] formatArgs)
    {
      return new LogEntry(LogType.Debug) {Message = Format(message, formatArgs)};
    }

    internal static LogEntry Info(string message, params object[] formatArgs)
    {
      return new LogEntry(LogType.Info) {Message = Format(message, formatArgs)};
    }

    /// <summary>
    /// Incoming and Outgoing entries are Info entries differing only by Direction, which ToString
    /// shows as the "&lt;&lt;&lt;&lt;" or "&gt;&gt;&gt;&gt;" marker.
    /// </summary>
    internal static LogEntry Incoming(string message, params object[] formatArgs)
    {
      return new LogEntry(LogType.Info) {Message = Format(message, formatArgs), Direction = LogDirection.Incoming};
    }

    internal static LogEntry Outgoing(string message, params object[] formatArgs)
    {
      return new LogEntry(LogType.Info) {Message = Format(message, formatArgs), Direction = LogDirection.Outgoing};
    }

    internal static LogEntry Warn(string message, params object[] formatArgs)
    {
      return new LogEntry(LogType.Warn) {Message = Format(message, formatArgs)};
    }

    internal static LogEntry Error(string message, params object[] formatArgs)
    {
      return new LogEntry(LogType.Error) {Message = Format(message, formatArgs)};
    }

    private static string Format(string message, object[] formatArgs)
    {
      // With no arguments the message is returned untouched, so braces in it need no escaping;
      // with arguments string.Format applies and throws FormatException on a malformed pattern.
      if (formatArgs.Length > 0)
        return string.Format(message, formatArgs);
      return message;
    }

    /// <exclude/>
    public DateTime Time { get; internal set; }

    /// <exclude/>
    public LogType LogType { get; internal set; }

    /// <exclude/>
    public LogDirection Direction { get; internal set; }

    /// <exclude/>
    public string Category { get; internal set; }

    /// <exclude/>
    public int ManagedThreadId { get; internal set; }

    /// <exclude/>
    public string RequestId { get; internal set; }

    /// <exclude/>
    public string RequestString { get; internal set; }

    /// <exclude/>
    public string Message { get; internal set; }

    /// <exclude/>
    public Exception Exception { get; internal set; }

    /// <exclude/>
    public virtual List<Pair<string, object>> NamedProperties { get; internal set; }

    public override string ToString()
    {
      var buf = new StringBuilder();
      var dirStr = this.Direction == LogDirection.None
        ? "----"
        : this.Direction == LogDirection.Incoming ? "<<<<" : ">>>>";

      // For an incoming entry on thread 7 with request id r1, the header is "<<<< ", the time in
      // sortable yyyy-MM-ddTHH:mm:ss form, then " 7 r1"; request id and category are each omitted
      // when null.
      buf.Append(dirStr).Append(" ").Append(Time.ToString("s")).Append(" ").Append(ManagedThreadId);

      if (RequestId != null)
        buf.Append(" ").Append(RequestId);
      if (Category != null)
        buf.Append(" ").Append(Category);

      buf.Append(" - ").Append(GetLogBody()).Append(GetExceptionString()).Append(NewLine);

      return buf.ToString();
    }

    static readonly string NewLine = Environment.NewLine;

    protected virtual string GetLogBody()
    {
      var buf = new StringBuilder();
      var hasMessage = !string.IsNullOrEmpty(Message);
      if (hasMessage)
      {
        buf.Append(Message);
      }

      var hasNamedProperties = !ArrayUtils.IsNullOrEmpty(NamedProperties);
      if (hasNamedProperties)
      {
        var properties = new List<string>(NamedProperties.Count);
        foreach (var property in NamedProperties)
        {
          // Properties with null values are left out; the rest become name: value pairs joined by
          // commas, so id=5 and tags={a,b} give id: "5", tags: ["a", "b"].
          if (property.second != null)
          {
            properties.Add(property.first + ": " + GetFormattedValue(property.second));
          }
        }

        if (hasMessage)
        {
          buf.Append(" ");
        }

        buf.Append(string.Join(", ", properties.ToArray()));
      }

      // The newline separates body from exception text only when the body has content.
      if (Exception != null && (hasMessage || hasNamedProperties))
      {
        buf.Append(NewLine);
      }

      return buf.ToString();
    }

    static string GetFormattedValue(object value)
    {
      if (value == null)
      {
        return null;
      }

      // Arrays are formatted element by element through GetFormattedValue, so nested arrays appear
      // as nested brackets.
      var arrayValue = value as Array;
      if (arrayValue != null)
      {
        return GetFormattedStringFromArray(arrayValue);
      }

      return GetEscapedString(value.ToString());
    }

    static string GetEscapedString(string stringValue)
    {
      // Backslashes are doubled before quotes are escaped, so the backslash added for a quote is
      // not doubled again; the text a"b becomes "a\"b".
      return string.Format("\"{0}\"", stringValue.Replace("\\", "\\\\").Replace("\"", "\\\""));
    }

    static string GetFormattedStringFromArray(Array arrayValue)
    {
      var stringBuilder = new StringBuilder("[");
      if (!ArrayUtils.IsNullOrEmpty(arrayValue))
      {
        stringBuilder.Append(GetFormattedValue(arrayValue.GetValue(0)));

        for (int i = 1; i < arrayValue.Length; i++)
        {
          stringBuilder.Append(", ");
          stringBuilder.Append(GetFormattedValue(arrayValue.GetValue(i)));
        }
      }

      stringBuilder.Append("]");
      return stringBuilder.ToString();
    }

    public string GetExceptionString()
    {
      var buf = new StringBuilder();
      if (Exception != null)
      {
        // Walks the InnerException chain, appending each exception's text and, for a
        // ReflectionTypeLoadException, each of its loader exceptions; a newline separates chain
        // entries but none follows the last.
        for (var e = Exception; e != null; e = e.InnerException)
        {
          buf.Append(e);
          if (e is ReflectionTypeLoadException)
          {
            var reflectionExceptions = e as ReflectionTypeLoadException;
            foreach (Exception reflectionException in reflectionExceptions.LoaderExceptions)
            {
              buf.Append(String.Format("Load exception: {0}", reflectionException));
            }
          }
          if (e.InnerException != null)
            buf.Append(NewLine);
        }
      }
      return buf.ToString();
    }
  }
}
