using System.Collections.Generic;
using System.Linq;

namespace ETModel
{
    /// <summary>
    /// An event's master row (ThemesConfigCategory, keyed by Id = the event id). Category, Category2, Category3 and
    /// TaskCategory name the event's own tables (their registered names in ConfigLoader).
    /// </summary>
    public partial class ThemesConfig : IConfig
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int RefConfig { get; set; }

        public int GroupId { get; set; }

        public int[] Items { get; set; }

        public bool Disable { get; set; }

        public bool Mutex { get; set; }

        public int Duration { get; set; }

        /// <summary>The event's item class.</summary>
        public int Item { get; set; }

        /// <summary>The event's cost item class.</summary>
        public int CostItem { get; set; }

        /// <summary>Role level needed to take part (0 = none).</summary>
        public int UnlockLevel { get; set; }

        /// <summary>Seconds per step; 0 = the whole event is one step.</summary>
        public int StepLength { get; set; }

        /// <summary>Whether the event can be upgraded (ThemesConfigCategory.CanUpgrade).</summary>
        public bool Upgrade { get; set; }

        public string Category { get; set; }

        public string Category2 { get; set; }

        public string Category3 { get; set; }

        public string TaskCategory { get; set; }

        /// <summary>Week-card mail text: template "Mail_WeekCardContent" with {0} the card name and {1} the day number.</summary>
        public static string GetMailWeekCard(string name, int num)
        {
            return ActivitiesConfig.Format("Mail_WeekCardContent", name, num);
        }

        public int GetItem()
        {
            return Item;
        }

        public int GetCostItem()
        {
            return CostItem;
        }

        public bool IsUnlock(Role role)
        {
            return role.Level >= UnlockLevel;
        }

        /// <summary>Start of the theme's current step: StartTime + Step * StepLength.</summary>
        public long GetStepTime(Theme theme)
        {
            return theme.StartTime + (long) theme.Step * StepLength;
        }

        /// <summary>Start of the theme's next step; the event's end when it has a single step.</summary>
        public long GetNextStepTime(Theme theme)
        {
            return StepLength > 0 ? GetStepTime(theme) + StepLength : theme.EndTime;
        }

        public ThemeConfigCategory GetCategory()
        {
            return ConfigLoader.Get<ThemeConfigCategory>(Category);
        }

        public ThemeTaskConfigCategory GetTaskCategory()
        {
            return ConfigLoader.Get<ThemeTaskConfigCategory>(TaskCategory);
        }

        public T GetCategory2<T>() where T : class
        {
            return ConfigLoader.Get<T>(Category2);
        }

        public T GetCategory3<T>() where T : class
        {
            return ConfigLoader.Get<T>(Category3);
        }
    }

    public partial class ThemesConfigCategory : ConfigCategory<ThemesConfig>
    {
        private Dictionary<int, List<ThemesConfig>> byItem;

        public static ThemesConfigCategory Instance { get; private set; }

        /// <summary>Every event whose item is this class, or null.</summary>
        public List<int> GetIDByItem(int classId)
        {
            return Find(byItem, classId)?.Select(c => c.Id).ToList();
        }

        public bool CanUpgrade(int id)
        {
            return Get(id)?.Upgrade ?? false;
        }

        protected override void AfterLoad()
        {
            byItem = GroupBy(c => c.Item);
        }
    }

    /// <summary>Mail texts: localized templates (Mail.Localize) formatted with the event or card name.</summary>
    public static partial class ActivitiesConfig
    {
        public static string GetMailExpiredTitle(string name)
        {
            return Format("Mail_ThemeExpiredTitle", name);
        }

        public static string GetMailExpiredContent(string name)
        {
            return Format("Mail_ThemeExpiredContent", name);
        }

        public static string GetMailDailyTitle(string name)
        {
            return Format("Mail_WeekCardDailyTitle", name);
        }

        internal static string Format(string key, params object[] args)
        {
            return string.Format(Mail.Localize(key), args);
        }
    }

    /// <summary>Game constants, loaded from a data file ({ "Category": "CommonConfig", "Values": { ... } }).</summary>
    public static partial class CommonConfig
    {
        public static int[] CarnivalCardLevelNum;

        public static int[] CarnivalCardPlayTime;

        public static int[] CarnivalCardFinalProp;

        public static int[] CarnivalCardNormalProp;

        public static int[] RiftStartLevel;

        public static int[] ThemeTohnoTowerCost;

        public static int[] RallyMatchCost;

        public static int[] RallyMatchCard;

        public static int[] RegionSurveyRefreshPrices;

        public static int[] LimitedPassShopExp;
    }

    public static partial class TeamConfig
    {
        /// <summary>A team type's team id: the enum's value.</summary>
        public static int GetTeam(TeamType type)
        {
            return (int) type;
        }
    }
}
