namespace ETModel
{
    /// <summary>
    /// A survey area. Group is the survey's theme id; each survey has six areas with distinct Order.
    /// </summary>
    public partial class ThemeRegionSurveyAreaConfig : IConfig
    {
        public int Id { get; set; }

        public int Group { get; set; }

        public int Order { get; set; }

        /// <summary>Pool of the tasks this area draws from (ThemeRegionSurveyTaskConfig.Pool).</summary>
        public int TaskPool { get; set; }
    }

    public partial class ThemeRegionSurveyAreaConfigCategory : ConfigCategory<ThemeRegionSurveyAreaConfig>
    {
        public static ThemeRegionSurveyAreaConfigCategory Instance { get; private set; }
    }

    /// <summary>
    /// A survey task. Duration is in seconds; ItemIds and Amounts are parallel (base reward).
    /// </summary>
    public partial class ThemeRegionSurveyTaskConfig : IConfig
    {
        public int Id { get; set; }

        public int Pool { get; set; }

        public int Weight { get; set; }

        public int Star { get; set; }

        public int Duration { get; set; }

        public int ClueId { get; set; }

        public int[] ItemIds { get; set; }

        public long[] Amounts { get; set; }
    }

    public partial class ThemeRegionSurveyTaskConfigCategory : ConfigCategory<ThemeRegionSurveyTaskConfig>
    {
        public static ThemeRegionSurveyTaskConfigCategory Instance { get; private set; }
    }

    /// <summary>
    /// A task's clue: NeedCount heroes meeting CondType/CondValue (1 job, 2 unit quality, 3 hero quality,
    /// 4 race, 5 unit id) add BonusPercent.
    /// </summary>
    public partial class ThemeRegionSurveyClueConfig : IConfig
    {
        public int Id { get; set; }

        public int CondType { get; set; }

        public int CondValue { get; set; }

        public int NeedCount { get; set; }

        public int BonusPercent { get; set; }
    }

    public partial class ThemeRegionSurveyClueConfigCategory : ConfigCategory<ThemeRegionSurveyClueConfig>
    {
        public static ThemeRegionSurveyClueConfigCategory Instance { get; private set; }
    }

    /// <summary>
    /// Growth bonus of a hero or shape (TargetType is a RegionSurveyBonusTarget); Quality 0 matches any quality.
    /// </summary>
    public partial class ThemeRegionSurveyBonusConfig : IConfig
    {
        public int Id { get; set; }

        public int TargetType { get; set; }

        public int Quality { get; set; }

        public int StarMin { get; set; }

        public int StarMax { get; set; }

        public int TierMin { get; set; }

        public int TierMax { get; set; }

        public int BonusPercent { get; set; }
    }

    public partial class ThemeRegionSurveyBonusConfigCategory : ConfigCategory<ThemeRegionSurveyBonusConfig>
    {
        public static ThemeRegionSurveyBonusConfigCategory Instance { get; private set; }
    }
}
