using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using ETHotfix;

namespace ETModel
{
    /// <summary>
    /// An entry (No) of an event table. Loop is its loop group (see ThemeConfigCategory); No 0 is the global entry.
    /// Columns not declared here (e.g. "BuyLimet") are read with QueryInt.
    /// </summary>
    public partial class ThemeConfig
    {
        public int Id { get; set; }

        public int No { get; set; }

        /// <summary>Loop group of the entry: the group that applies to a theme is its loop type.</summary>
        public int Loop { get; set; }

        /// <summary>A group of another table (the present draw's ThemePresentGroupConfig.Group).</summary>
        public int Group { get; set; }

        public int Cond { get; set; }

        public int Cond2 { get; set; }

        public int Reset { get; set; }

        public int[] Custom { get; set; }

        /// <summary>Empty when the column is missing: a free entry has no costs to check.</summary>
        public int[] CostItems { get; set; } = new int[0];

        public int[] CostNums { get; set; } = new int[0];

        public List<BonusInfo> Bonus { get; set; }

        /// <summary>Role level needed for the entry (0 = none).</summary>
        public int UnlockLevel { get; set; }

        /// <summary>Event day (Theme.StepDays) from which the entry opens (0 = none).</summary>
        public int UnlockDay { get; set; }

        [JsonExtensionData]
        public Dictionary<string, JsonElement> Extra { get; set; }

        public int QueryInt(string key)
        {
            return ConfigCategory.QueryInt(Extra, key);
        }

        public BonusInfo GetFirstBonus()
        {
            return Bonus?.FirstOrDefault();
        }

        public List<BonusInfo> GetBonusInfos()
        {
            return Bonus;
        }

        /// <summary>What a purchase of the entry finally pays: its Bonus list.</summary>
        public List<BonusInfo> GetFinalBonusInfos()
        {
            return Bonus;
        }

        /// <summary>An entry without a cost.</summary>
        public bool IsFree()
        {
            return CostItems == null || CostItems.Length == 0;
        }

        /// <summary>Cond -1 means no purchase limit.</summary>
        public bool IsNoLimit()
        {
            return Cond == -1;
        }

        public bool IsUnlock(Role role, Theme theme)
        {
            return role.Level >= UnlockLevel && theme.StepDays >= UnlockDay;
        }
    }

    /// <summary>
    /// An event's entry table, keyed by No: Get(no), Keys, Values and Count see each No once (its first row).
    /// Rows are grouped by Loop (groups 0 .. MaxLoops-1); the theme overloads use the group of the theme's loop type.
    /// </summary>
    public partial class ThemeConfigCategory : ConfigCategory<ThemeConfig>
    {
        private Dictionary<int, Dictionary<int, ThemeConfig>> groups;

        public int MaxLoops => groups.Count;

        public ThemeConfig GetConfig(int no, int group)
        {
            Dictionary<int, ThemeConfig> configs = GetConfigs(group);
            return configs != null && configs.TryGetValue(no, out ThemeConfig config) ? config : null;
        }

        public ThemeConfig GetConfig(Theme theme, int no)
        {
            return GetConfig(no, theme.GetLoopsType());
        }

        /// <summary>The theme's group by No (in No order), or null.</summary>
        public Dictionary<int, ThemeConfig> GetConfigs(Theme theme)
        {
            return GetConfigs(theme.GetLoopsType());
        }

        public Dictionary<int, ThemeConfig> GetConfigs(int group)
        {
            return Find(groups, group);
        }

        /// <summary>The lowest entry of the theme's group after the global No 0.</summary>
        public ThemeConfig GetFirst(Theme theme)
        {
            return GetConfigs(theme)?.Values.FirstOrDefault(c => c.No != 0);
        }

        public ThemeConfig GetLast(Theme theme)
        {
            return GetConfigs(theme)?.Values.LastOrDefault(c => c.No != 0);
        }

        public int GetMaxNo(Theme theme)
        {
            return GetMaxNo(theme.GetLoopsType());
        }

        /// <summary>Highest No of the group (0 when it has none).</summary>
        public int GetMaxNo(int group)
        {
            return GetConfigs(group)?.Keys.LastOrDefault() ?? 0;
        }

        protected override int KeyOf(ThemeConfig row)
        {
            return row.No;
        }

        protected override void AfterLoad()
        {
            groups = GroupBy(c => c.Loop, c => c.No);
        }
    }

    public partial class RallyMatchConfig : ThemeConfig
    {
        public int Day { get; set; }

        public int Star { get; set; }
    }

    public partial class SpringAppointmentConfig : ThemeConfig
    {
        public int[] AddProg { get; set; }
    }

    public partial class IceSnowWishConfig : ThemeConfig
    {
        public bool HasLock { get; set; }
    }

    public partial class HalloweenWishConfig : ThemeConfig
    {
        public bool HasLock { get; set; }
    }

    public partial class SpringOutingWishConfig : ThemeConfig
    {
        public bool HasLock { get; set; }
    }

    /// <summary>A present-draw cost entry: entry No n prices the n-th draw.</summary>
    public partial class ThemePresentConfig : ThemeConfig, IThemePresentDrawConfig
    {
        public int DrawItem { get; set; }

        public int DrawNum { get; set; }
    }

    public interface IThemePresentDrawConfig
    {
        int DrawItem { get; }

        int DrawNum { get; }
    }

    /// <summary>Dungeon entries: Cond is a damage threshold and Cond2 the degree it earns.</summary>
    public partial class CarnivalDungeonConfigCategory : ThemeConfigCategory
    {
        /// <summary>The degree of the highest threshold maxDamage reaches (0 when none).</summary>
        public int GetNextDegree(long maxDamage)
        {
            return Values.Where(c => c.Cond <= maxDamage).OrderBy(c => c.Cond).LastOrDefault()?.Cond2 ?? 0;
        }
    }

    /// <summary>Rows are IceSnowSurpriseConfig ("Row" in the file).</summary>
    public partial class IceSnowSurpriseConfigCategory : ThemeConfigCategory
    {
        public IceSnowSurpriseConfig GetGameConfig(int unlockKind)
        {
            return Values.OfType<IceSnowSurpriseConfig>().FirstOrDefault(c => c.UnlockKind == unlockKind);
        }
    }

    /// <summary>Rows are SpringOutingSurpriseConfig ("Row" in the file).</summary>
    public partial class SpringOutingSurpriseConfigCategory : ThemeConfigCategory
    {
        public SpringOutingSurpriseConfig GetGameConfig(int unlockKind)
        {
            return Values.OfType<SpringOutingSurpriseConfig>().FirstOrDefault(c => c.UnlockKind == unlockKind);
        }
    }

    /// <summary>A surprise roll for one exploration kind: Rate percent per try; No selects the prop group.</summary>
    public partial class IceSnowSurpriseConfig : ThemeConfig
    {
        public int UnlockKind { get; set; }

        public int Rate { get; set; }
    }

    public partial class SpringOutingSurpriseConfig : ThemeConfig
    {
        public int UnlockKind { get; set; }

        public int Rate { get; set; }
    }

    /// <summary>Weighted surprise items, grouped by No.</summary>
    public partial class ThemeDrawPropConfigCategory : ConfigCategory<ThemeDrawPropConfig>
    {
        private Dictionary<int, List<ThemeDrawPropConfig>> byNo;

        /// <summary>The group's items, or null.</summary>
        public List<ThemeDrawPropConfig> GetConfigs(int no)
        {
            return Find(byNo, no);
        }

        /// <summary>The group's weights, parallel to GetConfigs(no), or null.</summary>
        public List<int> GetWeights(int no)
        {
            return GetConfigs(no)?.Select(c => c.Weight).ToList();
        }

        protected override void AfterLoad()
        {
            byNo = GroupBy(c => c.No);
        }
    }

    public partial class IceSnowSurprisePropConfigCategory : ThemeDrawPropConfigCategory
    {
    }

    public partial class SpringOutingSurprisePropConfigCategory : ThemeDrawPropConfigCategory
    {
    }

    public partial class ThemeDrawPropConfig
    {
        public int No { get; set; }

        public int ItemId { get; set; }

        public int Num { get; set; }

        public int Weight { get; set; }
    }

    /// <summary>Chapters by No.</summary>
    public partial class ThemeChapterConfigCategory : ConfigCategory<ThemeChapterConfig>
    {
        public int GetUnlockDelay(int chapter)
        {
            return Get(chapter)?.UnlockDelay ?? 0;
        }

        /// <summary>The first chapter after progress, or null when all are passed.</summary>
        public ThemeChapterConfig GetNextConfig(int progress)
        {
            return Values.FirstOrDefault(c => c.No > progress);
        }

        protected override int KeyOf(ThemeChapterConfig row)
        {
            return row.No;
        }
    }

    public partial class ThemeChapterConfig
    {
        public int No { get; set; }

        /// <summary>Seconds after the event start at which the chapter opens (0 = at once).</summary>
        public int UnlockDelay { get; set; }
    }

    public partial class ThemePresentGroupConfigCategory : ConfigCategory<ThemePresentGroupConfig>
    {
        private Dictionary<int, List<ThemePresentGroupConfig>> byGroup;

        /// <summary>The choices of a present group (empty when it has none).</summary>
        public List<ThemePresentGroupConfig> GetConfigs(int group)
        {
            return Find(byGroup, group) ?? new List<ThemePresentGroupConfig>();
        }

        protected override void AfterLoad()
        {
            byGroup = GroupBy(c => c.Group);
        }
    }

    /// <summary>One choice of a present group.</summary>
    public partial class ThemePresentGroupConfig
    {
        public int Group { get; set; }
    }
}
