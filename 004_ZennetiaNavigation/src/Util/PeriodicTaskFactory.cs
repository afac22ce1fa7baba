/*
 * Runs an action repeatedly on a long-running background task. Start wraps the action with a
 * cancellation check and launches MainPeriodicTaskAction, which sleeps for the optional delay,
 * then starts the action as a child task each cycle and waits the interval between cycles. The
 * loop ends after one run when the interval is infinite, after maxIterations runs, once the
 * stopwatch passes duration, or on cancellation, which throws OperationCanceledException. One
 * stopwatch, shared through the closure, counts only the interval waits and, in synchronous mode,
 * the time spent waiting on each action.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Zennetia.Navigation.Util
{
    public static class PeriodicTaskFactory
    {
        /// <summary>
        /// With the defaults the action runs once, with no delay and no time or count limit.
        /// </summary>
        public static System.Threading.Tasks.Task Start(Action action,
            int intervalInMilliseconds = Timeout.Infinite,
            int delayInMilliseconds = 0,
            int duration = Timeout.Infinite,
            int maxIterations = Timeout.Infinite,
            bool synchronous = false,
            CancellationToken cancelToken = new CancellationToken(),
            TaskCreationOptions periodicTaskCreationOptions = TaskCreationOptions.None)
        {
            var stopWatch = new Stopwatch();

            Action wrapperAction = () =>
            {
                CheckIfCancelled(cancelToken);
                action();
            };

            Action mainAction = () =>
            {
                MainPeriodicTaskAction(intervalInMilliseconds, delayInMilliseconds, duration, maxIterations, cancelToken,
                    stopWatch, synchronous, wrapperAction, periodicTaskCreationOptions);
            };

            // LongRunning hints that a dedicated thread is wanted, since the loop blocks in Sleep
            // and in waits.
            return Task.Factory.StartNew(mainAction, cancelToken, TaskCreationOptions.LongRunning,
                TaskScheduler.Current);
        }

        private static void MainPeriodicTaskAction(int intervalInMilliseconds, int delayInMilliseconds, int duration,
            int maxIterations, CancellationToken cancelToken, Stopwatch stopWatch, bool synchronous, Action wrapperAction,
            TaskCreationOptions periodicTaskCreationOptions)
        {
            // Action tasks attach to the outer task, so the task returned by Start completes only
            // after the action tasks it started have finished.
            var childOptions = TaskCreationOptions.AttachedToParent | periodicTaskCreationOptions;

            CheckIfCancelled(cancelToken);

            if (delayInMilliseconds > 0)
            {
                Thread.Sleep(delayInMilliseconds);
            }

            // Zero runs nothing; any negative value means no count limit, because the check below
            // needs maxIterations above zero.
            if (maxIterations == 0)
            {
                return;
            }

            var iterations = 0;

            using (var trigger = new ManualResetEventSlim(false))
            {
                // A duration of zero or less means no time limit; otherwise the loop stops once
                // the stopwatch time reaches duration, which counts waits rather than wall time.
                do
                {
                    CheckIfCancelled(cancelToken);

                    var t = Task.Factory.StartNew(wrapperAction, cancelToken, childOptions, TaskScheduler.Current);
                    // In synchronous mode the next cycle waits for the action to finish, and its
                    // failure or cancellation is swallowed so the loop goes on.
                    if (synchronous)
                    {
                        stopWatch.Start();
                        try
                        {
                            t.Wait(cancelToken);
                        }
                        catch
                        {
                            // ignored
                        }
                        stopWatch.Stop();
                    }

                    if (intervalInMilliseconds == Timeout.Infinite)
                    {
                        break;
                    }

                    iterations++;

                    // For example, maxIterations 3 runs the action three times and breaks before a
                    // fourth wait.
                    if (maxIterations > 0 && iterations >= maxIterations)
                    {
                        break;
                    }

                    try
                    {
                        stopWatch.Start();
                        // Nothing sets the trigger, so this is a cancellable sleep of one
                        // interval; cancellation throws OperationCanceledException.
                        trigger.Wait(intervalInMilliseconds, cancelToken);
                        stopWatch.Stop();
                    }
                    finally
                    {
                        trigger.Reset();
                    }

                    CheckIfCancelled(cancelToken);
                } while (duration <= 0 || stopWatch.ElapsedMilliseconds < duration);
            }
        }

        private static void CheckIfCancelled(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
