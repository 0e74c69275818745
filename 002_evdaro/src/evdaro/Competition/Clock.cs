using System;
using System.Threading;

namespace evdaro.Competition
{
    /// <summary>
    /// The clock the timing code reads: the PC clock shifted by an offset. <see cref="Set"/> moves it to a given time of day
    /// without touching the PC clock; <see cref="Reset"/> returns to the PC clock.
    /// </summary>
    public static class Clock
    {
        static long offsetTicks;

        /// <summary>The PC's local time shifted by the offset.</summary>
        public static DateTime CurrentDateTime => DateTime.Now.AddTicks(Interlocked.Read(ref offsetTicks));

        /// <summary>The time of day of <see cref="CurrentDateTime"/>.</summary>
        public static Time CurrentTime => Time.FromDateTime(CurrentDateTime);

        /// <summary>
        /// From now on the clock shows <paramref name="time"/> as today's time of day; the date is the one nearest to the PC clock,
        /// so a sync across midnight shifts by minutes, not by a day. A null time leaves the clock as it is.
        /// </summary>
        public static void Set(Time time)
        {
            if (time == null) return;
            DateTime now = DateTime.Now;
            Interlocked.Exchange(ref offsetTicks, (time.ToDateTimeNear(now) - now).Ticks);
        }

        /// <summary>Drops the offset: the clock shows the PC time again.</summary>
        public static void Reset()
        {
            Interlocked.Exchange(ref offsetTicks, 0);
        }
    }
}
