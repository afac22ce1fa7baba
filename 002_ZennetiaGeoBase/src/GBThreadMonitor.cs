/*
 * Optional diagnostics registry of threads. When EnableThreadTracking is on, Register records a
 * thread under its managed id with a weak reference and the creator's stack trace. DeRegister
 * removes the calling thread's entry, and GetThreadsReport summarises the counts and lists the
 * stacks of threads still alive. Access to the dictionary locks on the dictionary itself, and a
 * peak count is kept across registrations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

namespace Zennetia.GeoBase
{
    internal static class GBThreadMonitor
    {
        public static bool EnableThreadTracking { get; set; }

        private static Dictionary<int, ThreadInfo> threadRefs = new Dictionary<int, ThreadInfo>();
        private static int maxThreadCount = 0;

        private struct ThreadInfo
        {
            /// <summary>
            /// Weak, so the entry does not keep a thread object from being collected; a collected
            /// target counts as not alive.
            /// </summary>
            public WeakReference wRef;
            public string creatorStack;
        }

        public static int GetThreadsReport(out string threadsInfo)
        {
            var aliveDetails = new StringBuilder();
            int registeredThreads;
            var aliveThreads = 0;
            string totalInformation;
            lock (threadRefs)
            {
                foreach (var entry in threadRefs)
                {
                    var thread = (Thread)entry.Value.wRef.Target;
                    // Dead or collected threads stay registered and are counted, but get no detail
                    // block.
                    if (thread != null && thread.IsAlive)
                    {
                        aliveThreads++;
                        aliveDetails.AppendFormat(Environment.NewLine + "========== Thread {0}" + Environment.NewLine + "{1}", thread.Name, entry.Value.creatorStack);
                    }
                }
                registeredThreads = threadRefs.Count;
            }
            totalInformation = string.Format("registered {0}, alive {1}, max registered {2}\n", threadRefs.Count, aliveThreads, maxThreadCount);
            threadsInfo = totalInformation + aliveDetails;
            // Returns every registered entry, alive or not.
            return registeredThreads;
        }

        /// <summary>
        /// Register a thread so we can see how many there are
        /// at the point of a crash and know who created them.
        /// </summary>
        public static void Register(Thread thread)
        {
            if (!EnableThreadTracking)
                return;
            var ts = new StackTrace();
            lock (threadRefs)
            {
                // The indexer replaces an existing entry for the same managed id instead of
                // throwing.
                threadRefs[thread.ManagedThreadId] = new ThreadInfo { wRef = new WeakReference(thread), creatorStack = ts.ToString() };
                // Peak is taken after insertion, so it never falls when entries are removed.
                maxThreadCount = Math.Max(threadRefs.Count, maxThreadCount);
            }
        }
        /// <summary>
        /// Deregister a thread
        /// </summary>
        public static void DeRegister()
        {
            if (!EnableThreadTracking)
                return;
            lock (threadRefs)
            {
                // Removes by the calling thread's id, so it must run on the registered thread
                // itself; an absent id is ignored.
                threadRefs.Remove(Thread.CurrentThread.ManagedThreadId);
            }
        }
    }
}
