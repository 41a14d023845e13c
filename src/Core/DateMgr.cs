using System;

namespace ETModel
{
    /// <summary>
    /// The game clock: real time in whole Unix seconds. Days are counted in UTC, so day starts, day
    /// numbers and spans agree.
    /// </summary>
    public partial class DateMgr
    {
        public const int DayTime = 86400;

        public static DateMgr Game { get; } = new DateMgr();

        public int Now => (int) DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public string NowFormat => DateTimeOffset.FromUnixTimeSeconds(Now).ToString("yyyy-MM-dd HH:mm:ss");

        public int GetLocalDay()
        {
            return GetLocalDay(Now);
        }

        /// <summary>
        /// Day number of the time: whole days since 1970-01-01.
        /// </summary>
        public int GetLocalDay(long time)
        {
            return (int) (time / DayTime);
        }

        public int GetDayStartTime()
        {
            return GetDayStartTime(Now);
        }

        public int GetDayStartTime(long time)
        {
            return GetLocalDay(time) * DayTime;
        }

        /// <summary>
        /// Whole days from the day of from to the day of to.
        /// </summary>
        public int GetDaySpan(long from, long to)
        {
            return GetLocalDay(to) - GetLocalDay(from);
        }
    }
}
