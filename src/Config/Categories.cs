using System.Collections.Generic;
using System.Linq;
using ETHotfix;

namespace ETModel
{
    public partial class ThemeHeroFavorConfigCategory : ConfigCategory<ThemeHeroFavorConfig>
    {
        public static ThemeHeroFavorConfigCategory Instance { get; private set; }
    }

    public partial class ThemeHeroFavorConfig : IConfig
    {
        public int Id { get; set; }

        public int[] HeroList { get; set; }
    }

    /// <summary>Hero-play starting heroes, grouped by Group (an event's ThemesConfig.GroupId) and keyed by chapter No.</summary>
    public partial class ThemeHeroPrepareConfigCategory : ConfigCategory<ThemeHeroPrepareConfig>
    {
        private Dictionary<int, Dictionary<int, ThemeHeroPrepareConfig>> groups;

        public static ThemeHeroPrepareConfigCategory Instance { get; private set; }

        public bool CheckGroups(Theme theme)
        {
            return GetGroups(theme) != null;
        }

        /// <summary>The theme's group by No, or null.</summary>
        public Dictionary<int, ThemeHeroPrepareConfig> GetGroups(Theme theme)
        {
            return Find(groups, theme.GetConfig().GroupId);
        }

        protected override void AfterLoad()
        {
            groups = GroupBy(c => c.Group, c => c.No);
        }
    }

    public partial class ThemeHeroPrepareConfig
    {
        public int Group { get; set; }

        public int No { get; set; }

        public int[] Units { get; set; }

        public int Level { get; set; }

        public int Quality { get; set; }

        public int AutoUnit { get; set; }

        public int AutoUnitSolt { get; set; }

        public int HolyItemLv { get; set; }
    }

    /// <summary>Hero-play monster drops, grouped by Group (ThemesConfig.GroupId) and keyed by the monster's UnitId.</summary>
    public partial class ThemeHeroDropConfigCategory : ConfigCategory<ThemeHeroDropConfig>
    {
        private Dictionary<int, Dictionary<int, ThemeHeroDropConfig>> groups;

        public static ThemeHeroDropConfigCategory Instance { get; private set; }

        public Dictionary<int, ThemeHeroDropConfig> GetGroups(Theme theme)
        {
            return Find(groups, theme.GetConfig().GroupId);
        }

        protected override void AfterLoad()
        {
            groups = GroupBy(c => c.Group, c => c.UnitId);
        }
    }

    public partial class ThemeHeroDropConfig
    {
        public int Group { get; set; }

        public int UnitId { get; set; }

        public int Weight { get; set; }
    }

    /// <summary>Starting dungeon difficulty: the Level of the highest Power the role reaches.</summary>
    public partial class CarnivalDungeonPowerConfigCategory : ConfigCategory<CarnivalDungeonPowerConfig>
    {
        public static CarnivalDungeonPowerConfigCategory Instance { get; private set; }

        public int GetPowerToLevel(long power)
        {
            return rows.Where(c => c.Power <= power).OrderBy(c => c.Power).LastOrDefault()?.Level ?? 0;
        }
    }

    public partial class CarnivalDungeonPowerConfig
    {
        public long Power { get; set; }

        public int Level { get; set; }
    }

    /// <summary>A role team (Id = team id) with the events that create it at start and drop it at stop.</summary>
    public partial class RoleTeamConfigCategory : ConfigCategory<RoleTeamConfig>
    {
        public static RoleTeamConfigCategory Instance { get; private set; }

        /// <summary>true: the teams the event creates; false: the teams it drops. Null when none.</summary>
        public List<RoleTeamConfig> GetConfigsByTheme(int themeId, bool create)
        {
            List<RoleTeamConfig> list = Values.Where(c => (create ? c.CreateThemes : c.DropThemes)?.Contains(themeId) == true).ToList();
            return list.Count > 0 ? list : null;
        }
    }

    public partial class RoleTeamConfig : IConfig
    {
        public int Id { get; set; }

        public int[] CreateThemes { get; set; }

        public int[] DropThemes { get; set; }
    }

    public partial class ExpiredItemConfigCategory : ConfigCategory<ExpiredItemConfig>
    {
        public static ExpiredItemConfigCategory Instance { get; private set; }
    }

    /// <summary>Id is the expiring item; each one left pays ItemNum of ItemId.</summary>
    public partial class ExpiredItemConfig : IConfig
    {
        public int Id { get; set; }

        public int ItemId { get; set; }

        public int ItemNum { get; set; }
    }

    public partial class CarnivalCardPoolConfigCategory : ConfigCategory<CarnivalCardPoolConfig>
    {
        private Dictionary<int, List<CarnivalCardPoolConfig>> byType;

        public static CarnivalCardPoolConfigCategory Instance { get; private set; }

        /// <summary>Ids of the cards of a type (empty when it has none).</summary>
        public List<int> GetConfigs(int type)
        {
            return Find(byType, type)?.Select(c => c.Id).ToList() ?? new List<int>();
        }

        protected override void AfterLoad()
        {
            byType = GroupBy(c => c.Type);
        }
    }

    public partial class CarnivalCardPoolConfig : IConfig
    {
        public int Id { get; set; }

        public int Type { get; set; }

        public bool IsTiming { get; set; }
    }

    public partial class ThemeWeekCardConfigCategory : ConfigCategory<ThemeWeekCardConfig>
    {
        public static ThemeWeekCardConfigCategory Instance { get; private set; }
    }

    /// <summary>A week card: DeadLine and Balance are its keys in Role.Charge; Daily of Item is paid each day.</summary>
    public partial class ThemeWeekCardConfig : IConfig
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int DeadLine { get; set; }

        public int Balance { get; set; }

        public int Item { get; set; }

        public int Daily { get; set; }
    }

    /// <summary>Questions (Id) of each event (ThemeId).</summary>
    public partial class ThemeQuestionPoolConfigCategory : ConfigCategory<ThemeQuestionPoolConfig>
    {
        private Dictionary<int, List<ThemeQuestionPoolConfig>> byTheme;

        public static ThemeQuestionPoolConfigCategory Instance { get; private set; }

        /// <summary>The event's question count: its questions take indexes 1..count.</summary>
        public int GetMaxIndex(int themeId)
        {
            return Find(byTheme, themeId)?.Count ?? 0;
        }

        /// <summary>A new list of the event's question ids (empty when none).</summary>
        public List<int> GetGroupKeys(int themeId)
        {
            return Find(byTheme, themeId)?.Select(c => c.Id).ToList() ?? new List<int>();
        }

        protected override void AfterLoad()
        {
            byTheme = GroupBy(c => c.ThemeId);
        }
    }

    public partial class ThemeQuestionPoolConfig : IConfig
    {
        public int Id { get; set; }

        public int ThemeId { get; set; }
    }

    /// <summary>One event's production rows, by unit quality.</summary>
    public partial class ThemeAssignCategory
    {
        private readonly Dictionary<int, ThemeAssignConfig> byQuality;

        internal ThemeAssignCategory(IEnumerable<ThemeAssignConfig> configs)
        {
            byQuality = configs.DistinctBy(c => c.Quality).ToDictionary(c => c.Quality);
        }

        /// <summary>Output per minute of the role's units placed in these slots (0 = empty slot).</summary>
        internal int Sum(Role role, List<long> iids, bool throne)
        {
            int total = 0;
            foreach (long iid in iids)
            {
                UnitEns unit = iid > 0 ? role.GetUnit(iid) : null;
                if (unit != null && byQuality.TryGetValue(unit.Quality, out ThemeAssignConfig config))
                    total += throne ? config.ThroneProduct : config.NormalProduct;
            }

            return total;
        }
    }

    /// <summary>Per-minute output of a placed unit of this Quality in a normal or a throne slot of event ThemeId.</summary>
    public partial class ThemeAssignConfig
    {
        public int ThemeId { get; set; }

        public int Quality { get; set; }

        public int NormalProduct { get; set; }

        public int ThroneProduct { get; set; }

        public static int CalcProduct(Role role, ThemeAssignCategory category, List<long> normal, List<long> thrones)
        {
            return category == null ? 0 : category.Sum(role, normal, false) + category.Sum(role, thrones, true);
        }
    }

    /// <summary>A production table of ThemeAssignConfig rows, split by ThemeId.</summary>
    public partial class ThemeAssignConfigCategory : ConfigCategory<ThemeAssignConfig>
    {
        private Dictionary<int, ThemeAssignCategory> byTheme;

        /// <summary>The event's production group, or null.</summary>
        public ThemeAssignCategory GetGroup(int themeId)
        {
            return Find(byTheme, themeId);
        }

        protected override void AfterLoad()
        {
            byTheme = GroupBy(c => c.ThemeId).ToDictionary(p => p.Key, p => new ThemeAssignCategory(p.Value));
        }
    }

    public partial class CarnivalDisplayConfigCategory : ThemeAssignConfigCategory
    {
        public static CarnivalDisplayConfigCategory Instance { get; private set; }
    }

    public partial class RallyAssignConfigCategory : ThemeAssignConfigCategory
    {
        public static RallyAssignConfigCategory Instance { get; private set; }
    }

    public partial class MarketDisplayConfigCategory : ThemeAssignConfigCategory
    {
        public static MarketDisplayConfigCategory Instance { get; private set; }
    }

    public partial class YummyDisplayConfigCategory : ThemeAssignConfigCategory
    {
        public static YummyDisplayConfigCategory Instance { get; private set; }
    }

    /// <summary>A mini-game level reward: claimable once the best score of game Group (1..3) reaches Score.</summary>
    public partial class ThemeScoreLevelConfig : IConfig
    {
        public int Id { get; set; }

        public int Group { get; set; }

        public int Score { get; set; }
    }

    public partial class YummySynthesisLevelConfig : ThemeScoreLevelConfig
    {
    }

    public partial class YummySynthesisLevelConfigCategory : ConfigCategory<YummySynthesisLevelConfig>
    {
        public static YummySynthesisLevelConfigCategory Instance { get; private set; }
    }

    public partial class HalloweenBubbleLevelConfig : ThemeScoreLevelConfig
    {
    }

    public partial class HalloweenBubbleLevelConfigCategory : ConfigCategory<HalloweenBubbleLevelConfig>
    {
        public static HalloweenBubbleLevelConfigCategory Instance { get; private set; }
    }

    public partial class JumpMapGameLevelConfig : ThemeScoreLevelConfig
    {
    }

    public partial class JumpMapGameLevelConfigCategory : ConfigCategory<JumpMapGameLevelConfig>
    {
        public static JumpMapGameLevelConfigCategory Instance { get; private set; }
    }

    public partial class MergeBigWatermelonLevelConfig : ThemeScoreLevelConfig
    {
    }

    public partial class MergeBigWatermelonLevelConfigCategory : ConfigCategory<MergeBigWatermelonLevelConfig>
    {
        public static MergeBigWatermelonLevelConfigCategory Instance { get; private set; }
    }

    /// <summary>Round reward targets (No) of each event (ThemeId).</summary>
    public partial class AnniversaryGameTargetConfigCategory : ConfigCategory<AnniversaryGameTargetConfig>
    {
        private Dictionary<int, List<AnniversaryGameTargetConfig>> byTheme;

        public static AnniversaryGameTargetConfigCategory Instance { get; private set; }

        /// <summary>The event's targets, or null.</summary>
        public List<AnniversaryGameTargetConfig> GetConfigs(int themeId)
        {
            return Find(byTheme, themeId);
        }

        protected override void AfterLoad()
        {
            byTheme = GroupBy(c => c.ThemeId);
        }
    }

    public partial class AnniversaryGameTargetConfig
    {
        public int ThemeId { get; set; }

        public int No { get; set; }
    }

    /// <summary>Id is the event id.</summary>
    public partial class BossRiseBattleConfigCategory : ConfigCategory<BossRiseBattleConfig>
    {
        public static BossRiseBattleConfigCategory Instance { get; private set; }
    }

    public partial class BossRiseBattleConfig : IConfig
    {
        public int Id { get; set; }

        public int[] BossId { get; set; }

        public int[] BossLevel { get; set; }
    }

    /// <summary>Id is the event id.</summary>
    public partial class VoidClashBattleConfigCategory : ConfigCategory<VoidClashBattleConfig>
    {
        public static VoidClashBattleConfigCategory Instance { get; private set; }
    }

    /// <summary>BossId holds three bosses per stage (stage 1 first).</summary>
    public partial class VoidClashBattleConfig : IConfig
    {
        public int Id { get; set; }

        public int[] BossId { get; set; }
    }

    /// <summary>Default levels by tower level (Id), in Id order.</summary>
    public partial class VoidClashBattleLevelConfigCategory : ConfigCategory<VoidClashBattleLevelConfig>
    {
        public static VoidClashBattleLevelConfigCategory Instance { get; private set; }
    }

    public partial class VoidClashBattleLevelConfig : IConfig
    {
        public int Id { get; set; }

        public int Level { get; set; }
    }

    public partial class RallyMatchChapterConfigCategory : ConfigCategory<RallyMatchChapterConfig>
    {
        public static RallyMatchChapterConfigCategory Instance { get; private set; }
    }

    public partial class RallyMatchChapterConfig : IConfig
    {
        public int Id { get; set; }
    }

    /// <summary>The wheel's selectable big rewards; Group is the wheel entry group they belong to.</summary>
    public partial class ThemeWheelDrawConfigCategory : ConfigCategory<ThemeWheelDrawConfig>
    {
        private Dictionary<int, List<ThemeWheelDrawConfig>> byGroup;

        public static ThemeWheelDrawConfigCategory Instance { get; private set; }

        /// <summary>The group's big rewards, or null.</summary>
        public List<ThemeWheelDrawConfig> GetBigRewards(int group)
        {
            return Find(byGroup, group);
        }

        protected override void AfterLoad()
        {
            byGroup = GroupBy(c => c.Group);
        }
    }

    public partial class ThemeWheelDrawConfig : IConfig
    {
        public int Id { get; set; }

        public int Group { get; set; }
    }

    /// <summary>Id is the dress item class.</summary>
    public partial class UnitDressConfigCategory : ConfigCategory<UnitDressConfig>
    {
        public static UnitDressConfigCategory Instance { get; private set; }
    }

    public partial class UnitDressConfig : IConfig
    {
        public int Id { get; set; }

        public string SaveKey { get; set; }
    }

    public partial class ThemeGiftCustomPoolConfigCategory : ConfigCategory<ThemeGiftCustomPoolConfig>
    {
        public static ThemeGiftCustomPoolConfigCategory Instance { get; private set; }
    }

    public partial class ThemeGiftCustomPoolConfig : IConfig
    {
        public int Id { get; set; }

        public int Type { get; set; }

        public int LevelLimit { get; set; }

        public int UnlockKind { get; set; }

        public List<BonusInfo> Bonus { get; set; }

        public BonusInfo GetFirstBonus()
        {
            return Bonus?.FirstOrDefault();
        }
    }

    /// <summary>Rows are ExploreConfigGroup, each with its own list of Configs.</summary>
    public partial class ExploreConfigCategory : ConfigCategory<ExploreConfigGroup>
    {
        public static ExploreConfigCategory Instance { get; private set; }

        public IEnumerable<ExploreConfigGroup> GetGroups()
        {
            return Values;
        }
    }

    public partial class ExploreConfigGroup
    {
        public bool Disable { get; set; }

        /// <summary>One config per chapter.</summary>
        public List<ExploreConfig> Configs { get; set; }

        /// <summary>The config of that chapter when it has the level, or null.</summary>
        public ExploreConfig GetConfig(int chapter, int level)
        {
            return Configs?.FirstOrDefault(c => c.Covers(chapter, level));
        }
    }

    /// <summary>Exploration output of a chapter: Type 1 gold, 2 exp, 3 unit exp; Products[level - 1] per minute.</summary>
    public partial class ExploreConfig
    {
        public int Type { get; set; }

        public int Chapter { get; set; }

        public int[] Products { get; set; }

        /// <summary>Output per minute at that chapter and level (0 outside this config).</summary>
        public int GetProduct(int chapter, int level)
        {
            return Covers(chapter, level) ? Products[level - 1] : 0;
        }

        internal bool Covers(int chapter, int level)
        {
            return chapter == Chapter && level >= 1 && level <= (Products?.Length ?? 0);
        }
    }

    /// <summary>The item table (Id = item class).</summary>
    public partial class ItemConfigCategory : ConfigCategory<ItemConfig>
    {
        public static ItemConfigCategory Instance { get; private set; }
    }

    public partial class ItemConfig : IConfig
    {
        public int Id { get; set; }
    }
}
