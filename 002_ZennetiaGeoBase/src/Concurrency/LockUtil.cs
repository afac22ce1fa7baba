/*
 * Provides small concurrency helpers: a cancellation flag read from native memory, a
 * check-then-upgrade pattern for ReaderWriterLock, and Deferred, a signal that queues callbacks
 * until Set runs them. Deferred keeps its waiter list and signalled flag under a lock on itself.
 * Set swaps the list out and invokes the callbacks after releasing that lock. Callbacks registered
 * through Defer run at once if the signal is already set, otherwise on the next Set.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Threading;

using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Concurrency
{
  /// <exclude/>
  internal class NativeCancellationToken : ICancellationStatus
  {
    readonly IntPtr _handle;
    object _padlock = new object();

    /// <exclude />
    public NativeCancellationToken(IntPtr handle)
    {
      lock (_padlock)
      {
        _handle = handle;
      }
    }

    /// <exclude/>
    public bool IsCancellationRequested
    {
      get
      {
        lock (_padlock)
        {
          // A zero handle never reports cancellation; otherwise any non-zero 32-bit value at the
          // address counts as cancelled.
          return _handle != IntPtr.Zero && System.Runtime.InteropServices.Marshal.ReadInt32(_handle) != 0;
        }
      }
    }
  }

  /// <exclude/>
  internal static class LockUtil
  {
    internal static bool AcquireWrite(ReaderWriterLock padlock, Function<bool> condition)
    {
      LockCookie cookie = new LockCookie();
      return AcquireWrite(padlock, condition, ref cookie);
    }

    /// <summary>
    /// The reader lock is taken first so the condition can be tested cheaply; upgrading can briefly
    /// release the lock and let another writer in, so the condition is tested again afterwards. On
    /// true the caller holds the writer lock and must downgrade with the cookie; on false it still
    /// holds the reader lock and must release it.
    /// </summary>
    internal static bool AcquireWrite(ReaderWriterLock padlock, Function<bool> condition, ref LockCookie cookie)
    {
      padlock.AcquireReaderLock(Timeout.Infinite);
      if (!condition())
      {
        return false;
      }

      cookie = padlock.UpgradeToWriterLock(-1);
      if (condition())
      {
        return true;
      }

      padlock.DowngradeFromWriterLock(ref cookie);
      return false;
    }
  }

  /// <exclude/>
  public class Deferred
  {
    public delegate void DeferredAction();
    public delegate void ExceptionHandler(Exception ex);

    private class AsyncEventResult:IAsyncResult
    {
      public AsyncCallback Callback { get; set; }

      #region IAsyncResult Members

      public object AsyncState { get; set; }

      public WaitHandle AsyncWaitHandle { get; set; }

      public bool CompletedSynchronously { get; set; }

      public bool IsCompleted { get; set; }

      #endregion
    }

    private bool m_signalled;
    private List<AsyncEventResult> m_waiters;
    private ManualResetEvent m_event;

    public Deferred()
    {
      m_event = new ManualResetEvent(false);
      m_waiters = new List<AsyncEventResult>();
    }

    public IAsyncResult BeginWait(AsyncCallback callback, object state)
    {
      AsyncEventResult result = new AsyncEventResult {
                                  Callback = callback,
                                  AsyncState = state,
                                  AsyncWaitHandle = m_event
                                };

      lock (this)
      {
        // Once signalled, a new waiter completes synchronously on the calling thread; a waiter
        // without a callback is never queued, since Set would have nothing to invoke for it.
        if (m_signalled)
        {
          result.IsCompleted = true;
          result.CompletedSynchronously = true;
          if (result.Callback != null)
            result.Callback(result);
        }
        else if (result.Callback != null)
        {
          m_waiters.Add(result);
        }
      }

      return result;
    }

    public void EndWait(IAsyncResult res)
    {
      res.AsyncWaitHandle.WaitOne();
    }

    public void Wait()
    {
      m_event.WaitOne();
    }

    public void Defer(DeferredAction action)
    {
      // EndWait returns at once here because this callback only runs after the event is set.
      BeginWait(delegate(IAsyncResult res) { 
        EndWait(res);
        action();
      }, null);
    }

    public void Defer(ExceptionHandler onException, DeferredAction action)
    {
      Defer(delegate() {
        try {
          action();
        } catch(Exception ex) {
          onException(ex);
        }
      });
    }

    /// <summary>
    /// Queued even when already signalled, so the action runs on the next Set call rather than
    /// immediately.
    /// </summary>
    public void DeferAlways(DeferredAction action)
    {
      lock (this) {
        m_waiters.Add(new AsyncEventResult { Callback = delegate { action(); } });
      }
    }

    public void DeferAlways(ExceptionHandler onException, DeferredAction action)
    {
      DeferAlways(delegate() {
        try {
          action();
        } catch(Exception ex) {
          onException(ex);
        }
      });
    }

    /// <summary>
    /// Each call drains the waiters registered since the previous call, but the event is set only
    /// the first time; callbacks run from the swapped-out list, so waiters they add land in the
    /// fresh list for a later Set.
    /// </summary>
    public void Set()
    {
      List<AsyncEventResult> waiters = null;
      lock (this)
      {
        foreach (var waiter in m_waiters)
        {
          waiter.IsCompleted = true;
        }

        if (!m_signalled)
        {
          m_signalled = true;
          m_event.Set();
        }
        waiters = m_waiters;
        m_waiters = new List<AsyncEventResult>();
      }

      foreach (var waiter in waiters)
      {
        waiter.Callback(waiter);
      }
    }
  }
}
