/*
 * Enumerations for record kinds, team kinds and unit attributes. TeamType values double as team
 * ids, so reordering its members changes which stored team each name reaches.
 */
namespace ETModel
{
    /// <summary>
    /// Members key Role.Records together with an argument, and Role.DailyRecords alone.
    /// </summary>
    public enum RecordType
    {
        HeroFavor,
        VoidClash,
        IfrIteration,
        PackTotalPoint,
        Explore,
        FbChallenge,
        UnionBoss,
        WorldBossDamage
    }

    /// <summary>Team kinds; TeamConfig.GetTeam gives the value as the team id. VoidClashBoss..Boss3 must stay consecutive.</summary>
    public enum TeamType
    {
        ThemeHero,
        BossRise,
        ThemeMonster,
        VoidClashRecommend,
        VoidClashRecommendEx,
        VoidClashAuto,
        VoidClashBoss,
        VoidClashBoss2,
        VoidClashBoss3
    }

    public enum UnitType
    {
        Hero
    }

    public enum UnitEnsType
    {
        ThemeHero
    }

    public enum UnitQuality
    {
    }

    public enum UnitJob
    {
    }

    public enum UnitRace
    {
    }
}
