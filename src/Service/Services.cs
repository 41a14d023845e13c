using System;
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The gift-pack push: each role's recorded event active dates.
    /// </summary>
    public partial class GiftPackComponent
    {
        internal readonly Dictionary<(long, int), (int StartTime, int EndTime, int Duration)> activeDates =
                new Dictionary<(long, int), (int StartTime, int EndTime, int Duration)>();

        /// <summary>
        /// The active dates recorded for this role and event, or null.
        /// </summary>
        public (int StartTime, int EndTime, int Duration)? GetActiveDate(long roleGuid, int themeId)
        {
            return activeDates.TryGetValue((roleGuid, themeId), out var date) ? date : null;
        }
    }

    public static partial class GiftPackComponentSystem
    {
        /// <summary>
        /// Records the event's active dates for the role, once: a later call for the same role and event keeps the first.
        /// </summary>
        public static void TryPushActiveDate(GiftPackComponent self, Role role, Theme theme, int themeId, int startTime, int endTime, int duration)
        {
            self.activeDates.TryAdd((role.Guid, themeId), (startTime, endTime, duration));
        }
    }

    public static partial class LogUtil
    {
        /// <summary>
        /// Writes the item log line to standard output; now is the count after the change.
        /// </summary>
        public static void LogItem(Role role, int classId, int now, int amount, string logFrom)
        {
            Console.WriteLine($"item role={role.Guid} class={classId} amount={amount} now={now} from={logFrom}");
        }
    }
}
