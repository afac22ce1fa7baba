/*
 * Immutable pair of a Distance and a TimeSpan, built directly or by summing a sequence of pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zennetia.Routing
{
    public struct TimeAndDistance : ITimeAndDistance
    {
        public TimeAndDistance(Distance distance, TimeSpan time)
            : this()
        {
            Distance = distance;
            Time = time;
        }

        /// <summary>
        /// Sums meters and ticks separately; for example 100 m in 30 s plus 250 m in 45 s gives 350
        /// m in 75 s, and an empty sequence gives zero for both.
        /// </summary>
        public TimeAndDistance(IEnumerable<TimeAndDistance> timeAndDistances)
            : this(new Distance(Routing.Distance.Unit.Meters, timeAndDistances.Sum(t => t.Distance.Meters)), new TimeSpan(timeAndDistances.Sum(t => t.Time.Ticks)))
        {

        }

        public Distance Distance { get; private set; }
        public TimeSpan Time { get; private set; }
    }
}
