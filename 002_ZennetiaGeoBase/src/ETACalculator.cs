using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Scales the remaining planned time by how fast recent progress runs against the plan, using a
    /// sliding window of per-tick planned-time gains.
    /// </summary>
    public class ETACalculator
    {
        private const double MinRatio = 0.33;
        private const double MaxRatio = 10.0;
        // The tick length is incorrect in seconds, it should have a reaction constant which states that we're concerned with comparing
        // one intersection against other intersections using a ratio. if they're same then this will stay at equals amounts of time remaining.
        private double reactionConstant = 9;
        private double TickLengthSecs;	// We measure the success rate of ticks predicting x seconds ahead.
        private int minimumFilterLength = 60;
        private int maximumFilterLength = 300;
        private int WindowSizeTicks;
        private const int StoppedLimitTicks = 10;

        private LinkedList<TimeSpan> m_slidingWindow;
        private DateTime m_prevTickRealTime;
        private TimeSpan m_prevTickEstTime;
        private TimeSpan m_currentEstTime;
        private int m_stoppedCount;
        private TimeSpan m_timeRemaining;
        private TimeSpan m_expectedTime;

        public ETACalculator(TimeSpan expectedTime, TimeSpan tickLength, double routeLength)
        {
            TickLengthSecs = tickLength.TotalSeconds;
            m_slidingWindow = new LinkedList<TimeSpan>();
            // Algebraically tickLength * reactionConstant / expectedTime cancels the route length,
            // giving expectedSeconds / (tickSeconds * 9); e.g. 3600 s with 1 s ticks gives 400,
            // clamped to 300.
            WindowSizeTicks = (int)(routeLength / (tickLength.TotalSeconds * reactionConstant * (routeLength / expectedTime.TotalSeconds)));
            if (WindowSizeTicks < minimumFilterLength)
                WindowSizeTicks = minimumFilterLength;
            if (WindowSizeTicks > maximumFilterLength)
                WindowSizeTicks = maximumFilterLength;

            SetExpectedTime(expectedTime);

            // We'll need to fill the array to keep it happy.
            ResetWindow();
        }

        public void SetExpectedTime(TimeSpan expectedTime)
        {
            lock (this)
            {
                m_timeRemaining = expectedTime;
                m_expectedTime = expectedTime;
                m_prevTickEstTime = TimeSpan.Zero;
                m_currentEstTime = TimeSpan.Zero;
            }
        }

        private void ResetWindow()
        {
            lock (this)
            {
                m_slidingWindow.Clear();
                for (var i = 0; i < WindowSizeTicks; i++)
                {
                    // Filled with exactly one tick of planned time each, so the initial ratio is 1
                    // and the ETA equals the planned remaining time.
                    m_slidingWindow.AddFirst(TimeSpan.FromSeconds(TickLengthSecs));
                }
                m_prevTickRealTime = DateTime.Now;
                m_prevTickEstTime = TimeSpan.Zero;
                m_currentEstTime = TimeSpan.Zero;
            }
        }

        internal void Tick(DateTime now)
        {
            lock (this)
            {
                // First, if there's more than 2 hours since the last tick, reset,
                // since the simulator may have been opened on an old sim file.
                if (now > m_prevTickRealTime + TimeSpan.FromHours(2))
                {
                    ResetWindow();
                }

                if (m_currentEstTime != TimeSpan.Zero)
                {
                    var td = m_currentEstTime - m_prevTickEstTime;
                    
                    // A tick gaining less than a tenth of a tick of planned time counts towards
                    // stopped; ten such ticks stop the window from updating.
                    if (td.TotalSeconds < TickLengthSecs / MaxRatio)
                    {
                        if (m_stoppedCount < StoppedLimitTicks)
                            m_stoppedCount++;
                    }
                    else if (m_stoppedCount > 0)
                    {
                        m_stoppedCount--;
                    }

                    // Window values are clamped to between a tenth and three times a tick,
                    // bounding the ratio between 0.33 and 10.
                    if (m_prevTickEstTime != TimeSpan.Zero && m_stoppedCount < StoppedLimitTicks)
                    {
                        m_prevTickRealTime = now;
                        // Clamp this window value to be reasonable.
                        if (td.TotalSeconds > TickLengthSecs / MinRatio)
                        {
                            td = TimeSpan.FromSeconds(TickLengthSecs / MinRatio);
                        }
                        if (td.TotalSeconds < TickLengthSecs / MaxRatio)
                        {
                            td = TimeSpan.FromSeconds(TickLengthSecs / MaxRatio);
                        }

                        m_slidingWindow.RemoveLast();
                        m_slidingWindow.AddFirst(td);
                    }
                    m_prevTickEstTime = m_currentEstTime;
                }
            }
        }

        // This method is called instead of tick to fixup the ETA; It uses the information
        // available to calculate an estimate of the ETA.
        public TimeSpan TimeRemaining(DateTime currentTime, double speed, TimeSpan currentLinkStartTime, TimeSpan currentLinkEndTime, double currentLinkLength, double distanceToNextIntersection)
        {
            lock (this) // Make this method thread safe
            {
                // Invalid inputs, stopping, or going backwards on the plan reset the window and
                // return the last estimate.
                if (speed <= 0 || currentLinkEndTime < currentLinkStartTime || currentLinkEndTime < m_currentEstTime || currentLinkLength == 0)
                {
                    ResetWindow();
                    return m_timeRemaining;
                }

                var ratioRemainingOnLink = MathUtil.Clamp(distanceToNextIntersection / currentLinkLength, 0.0, 1.0);


                // Interpolates planned time along the link; ratio 1 means at the link start, 0 at
                // its end.
                m_currentEstTime = TimeSpan.FromSeconds(currentLinkStartTime.TotalSeconds * ratioRemainingOnLink + currentLinkEndTime.TotalSeconds * (1 - ratioRemainingOnLink));

                var totalWindowTime = TimeSpan.Zero;

                foreach (var ts in m_slidingWindow)
                {
                    totalWindowTime += ts;
                }

                // Actual over planned time for the window; e.g. gains totalling half the window's
                // ticks give a ratio of 2.
                var calculatedRatio = TickLengthSecs * WindowSizeTicks / totalWindowTime.TotalSeconds;

                var diffInESTime = (m_expectedTime - m_currentEstTime);


                m_timeRemaining = TimeSpan.FromSeconds(calculatedRatio * diffInESTime.TotalSeconds);

                // Prevent versions < R2.3.2 displaying 00:00 prior to arriving.
                if (m_timeRemaining.TotalMinutes < 1)
                    m_timeRemaining = new TimeSpan(0, 1, 0);

                return m_timeRemaining;
            }
        }
    }
}
