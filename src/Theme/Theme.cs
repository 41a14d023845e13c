using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// Base of every event type: one role's state in one event.
    /// </summary>
    public partial class Theme
    {
        public static ThemeFlag BonusFlag { get; } = new ThemeFlag();

        public static ThemeFlag FreeBonusFlag { get; } = new ThemeFlag();

        public static ThemeFlag VipBonusFlag { get; } = new ThemeFlag();

        public static ThemeFlag TaskBonusFlag { get; } = new ThemeFlag();

        public static ThemeFlag TaskVipBonusFlag { get; } = new ThemeFlag();

        /// <summary>
        /// Task progress by task id, for tasks with no DataKey.
        /// </summary>
        public static ThemeValue TaskProgValue { get; } = new ThemeValue();

        private static readonly ThemeValue progFragValue = new ThemeValue();

        /// <summary>
        /// Entries of the stores, by store.
        /// </summary>
        internal readonly Dictionary<ThemeStore, Dictionary<int, int>> Stores = new Dictionary<ThemeStore, Dictionary<int, int>>();

        private readonly Dictionary<string, int> named = new Dictionary<string, int>();

        /// <summary>
        /// Per-No counters for No != 0 (No 0 is ProgValue).
        /// </summary>
        public ThemeValue ProgFragValue => progFragValue;

        public int ID { get; set; }

        /// <summary>
        /// Key in the role's ThemeContainer, set by ThemeContainer.Add.
        /// </summary>
        public string Index { get; internal set; }

        /// <summary>
        /// The role, set by ThemeContainer.Add.
        /// </summary>
        public Role Domain { get; internal set; }

        /// <summary>
        /// 0 means no bound.
        /// </summary>
        public int StartTime { get; set; }

        /// <summary>
        /// 0 means no bound.
        /// </summary>
        public int EndTime { get; set; }

        public int Step { get; set; }

        /// <summary>
        /// Day of the event, the start day being day 1.
        /// </summary>
        public int StepDays => DateMgr.Game.GetDaySpan(StartTime, DateMgr.Game.Now) + 1;

        public int Loops { get; set; }

        public int ProgValue { get; set; }

        public int ProgValue2 { get; set; }

        public int ProgValue3 { get; set; }

        public long ProgLong2 { get; set; }

        public long ProgLong3 { get; set; }

        public int ShareProgValue { get; set; }

        public bool IsVip { get; set; }

        public bool IsBuyVip { get; set; }

        public int BuyGroupVip { get; set; }

        public int GroupVip { get; set; }

        public int GetInt(string key)
        {
            return named.GetValueOrDefault(key);
        }

        public void SetInt(string key, int value)
        {
            named[key] = value;
        }

        public bool GetBoolean(string key)
        {
            return GetInt(key) != 0;
        }

        public void SetBoolean(string key, bool value)
        {
            SetInt(key, value ? 1 : 0);
        }
    }
}
