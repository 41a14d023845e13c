/*
 * Declares the event types: one partial subclass of Theme per kind of event, most with no members
 * here, plus bases that several types share (ThemeGame, ThemeScoreGame, ThemeAssign,
 * ThemeWelcomeBackBase, ThemeBoss, ThemeHeroDraw, RallyMatch). Scalar state sits in
 * auto-properties on each instance. Per-index state goes through static ThemeFlag and ThemeValue
 * objects. Such an object is only a key, and the entries it reads and writes live in the Theme
 * instance passed to it, so one static store serves every instance without their data mixing.
 * CarnivalCard.BuildScore is the only method, packing a score and a play time into one rank value.
 */
using System;
using System.Collections.Generic;

namespace ETModel
{
    public partial class ThemeSign : Theme
    {
    }

    public partial class ThemeVipLogin2 : Theme
    {
    }

    public partial class ThemeVipLogin : Theme
    {
    }

    public partial class ThemeStepCharge : Theme
    {
    }

    public partial class ThemeFavorLoginPass : Theme
    {
    }

    public partial class ThemeFavorPass : Theme
    {
    }

    public partial class ThemeHeroGrade : Theme
    {
    }

    public partial class ThemeHeroPlay : Theme
    {
    }

    public partial class RallyPuzzle : Theme
    {
    }

    public partial class BossRiseBattle : Theme
    {
    }

    public partial class IceSnowVip : Theme
    {
    }

    public partial class ThemeGodFall : Theme
    {
    }

    public partial class ThemeCampWar : Theme
    {
    }

    public partial class ThemeMain : Theme
    {
    }

    public partial class ThemeRedPacket : Theme
    {
    }

    public partial class ThemeDailyCharged : Theme
    {
    }

    public partial class ThemeDaysCharged : Theme
    {
    }

    public partial class ThemeCharged : Theme
    {
    }

    public partial class ThemeGiftDailyTask : Theme
    {
    }

    public partial class ThemeTask : Theme
    {
    }

    public partial class IceSnowDraw : Theme
    {
    }

    public partial class HalloweenDraw : Theme
    {
    }

    public partial class SpringOutingDraw : Theme
    {
    }

    public partial class RedPacketRain : Theme
    {
    }

    public partial class ThemeShop : Theme
    {
    }

    public partial class ThemeGift : Theme
    {
    }

    public partial class ThemeDailyGift : Theme
    {
    }

    public partial class ThemeRank : Theme
    {
    }

    public partial class Rift : Theme
    {
    }

    public partial class ThemeTrain : Theme
    {
    }

    public partial class ThemeLevelVip : Theme
    {
    }

    public partial class ThemeMixed : Theme
    {
    }

    public partial class ThemeShopLevel : Theme
    {
    }

    public partial class ThemeGiftTask : Theme
    {
    }

    public partial class ThemeHomoTask : Theme
    {
    }

    public partial class ThemeBlindBox : Theme
    {
    }

    public partial class ThemeRush : Theme
    {
    }

    public partial class ThemeCampTask : Theme
    {
    }

    public partial class ThemeFreeHero : Theme
    {
    }

    public partial class ThemeLimitedPassShop : Theme
    {
    }

    public partial class IceSnowSurprise : Theme
    {
    }

    public partial class SpringOutingSurprise : Theme
    {
    }

    public partial class SpringAppointment : Theme
    {
    }

    public partial class ThemeLuckyCode : Theme
    {
    }

    public partial class ThemeChainGift : Theme, IShopSaleOnce
    {
    }

    public partial class ThemeWishDraw3 : ThemeHeroDraw
    {
    }

    public partial class RallySingleMatch : RallyMatch
    {
    }

    public partial class CarnivalDisplay : ThemeAssign
    {
    }

    public partial class RallyAssign : ThemeAssign
    {
    }

    public partial class MarketDisplay : ThemeAssign
    {
    }

    public partial class YummyDisplay : ThemeAssign
    {
    }

    public partial class ThemeWelcomeBack : ThemeWelcomeBackBase
    {
    }

    public partial class ThemeWelcomeBackCharged : ThemeWelcomeBackBase
    {
    }

    public partial class ThemeWelcomeBackOnlyGift : ThemeWelcomeBackBase
    {
    }

    public partial class ThemeWelcomeBackShop : ThemeWelcomeBackBase
    {
    }

    public partial class ThemeWelcomeBackGift : ThemeWelcomeBackBase
    {
    }

    /// <summary>
    /// Declares no members: a type that lists it, as ThemeChainGift does, gains only the tag, which
    /// code can test with is or as.
    /// </summary>
    public interface IShopSaleOnce
    {
    }

    /// <summary>
    /// Members shared by the mini-games with one daily and one total score.
    /// </summary>
    public abstract partial class ThemeGame : Theme
    {
        /// <summary>
        /// BuyTimes and JoinTimes belong to ThemeGame alone. ThemeScoreGame, ValentineQuestion,
        /// MidAutumnStack and BossRelayBattle declare same-named properties of their own, so code
        /// that reads them through a ThemeGame reference reaches types such as CarnivalCard and
        /// YummyFlappy, but never those four.
        /// </summary>
        public int BuyTimes { get; set; }

        public int JoinTimes { get; set; }

        /// <summary>
        /// DailyScore and TotalScore are separate plain ints with no link between them: writing one
        /// leaves the other as it was, and both start at 0.
        /// </summary>
        public int DailyScore { get; set; }

        public int TotalScore { get; set; }
    }

    /// <summary>
    /// Members shared by the mini-games with three scores.
    /// </summary>
    public abstract partial class ThemeScoreGame : Theme
    {
        /// <summary>
        /// ThemeScoreGame is a sibling of ThemeGame, not a subclass, so these BuyTimes and
        /// JoinTimes are distinct members even though the names match.
        /// </summary>
        public int BuyTimes { get; set; }

        public int JoinTimes { get; set; }

        /// <summary>
        /// The scores come as three triples sharing a suffix, DailyScoreN, TotalScoreN and
        /// MaxScoreN for N from 1 to 3. Each is an independent int starting at 0.
        /// </summary>
        public int DailyScore1 { get; set; }

        public int DailyScore2 { get; set; }

        public int DailyScore3 { get; set; }

        public int TotalScore1 { get; set; }

        public int TotalScore2 { get; set; }

        public int TotalScore3 { get; set; }

        public int MaxScore1 { get; set; }

        public int MaxScore2 { get; set; }

        public int MaxScore3 { get; set; }
    }

    public partial class ThemeNewSpringSign : Theme
    {
        /// <summary>
        /// 0-based day flags.
        /// </summary>
        public static ThemeFlag DailyValue { get; } = new ThemeFlag();

        public int Retroactive { get; set; }

        public bool IsAdd { get; set; }
    }

    public partial class ThemeKuroshioJoy : Theme
    {
        /// <summary>
        /// This DailyValue is a different ThemeFlag object from those of ThemeNewSpringSign and
        /// ThemeKuroshio. The store object is the key into Theme.Stores, so flags set through one
        /// are never seen through another, even on the same theme instance.
        /// </summary>
        public static ThemeFlag DailyValue { get; } = new ThemeFlag();
    }

    public partial class ThemeKuroshio : Theme
    {
        public static ThemeFlag DailyValue { get; } = new ThemeFlag();
    }

    public partial class ThemeWishDraw : Theme
    {
        /// <summary>
        /// Add and Sub change only the entry of the theme passed in, and Clear(theme) drops every
        /// index of that theme at once.
        /// </summary>
        public static ThemeValue DrawTimesValue { get; } = new ThemeValue();

        public static ThemeFlag FirstItemGuardValue { get; } = new ThemeFlag();
    }

    public partial class ThemePresent : Theme
    {
        public static ThemeValue BonusItemValue { get; } = new ThemeValue();
    }

    public partial class ThemeDisplay : Theme
    {
        /// <summary>
        /// A key distinct from Theme.BonusFlag, so setting an index here does not set it in
        /// BonusFlag.
        /// </summary>
        public static ThemeFlag FinishFlag { get; } = new ThemeFlag();
    }

    public partial class ThemeTohnoTower : Theme
    {
        /// <summary>
        /// Star bits per No.
        /// </summary>
        public static ThemeValue StarFlagValue { get; } = new ThemeValue();
    }

    public partial class MarketDraw : Theme
    {
        /// <summary>
        /// Despite its name this is a ThemeValue. Each index holds an int read with Get, not a bool
        /// read with Check, and values other than 0 and 1 are kept as they are.
        /// </summary>
        public static ThemeValue ExchangeFlag { get; } = new ThemeValue();
    }

    public partial class IceSnowHouse : Theme
    {
        /// <summary>
        /// Task ids in slots 1..3.
        /// </summary>
        public static ThemeValue DiamondTaskFlag { get; } = new ThemeValue();
    }

    public partial class ThemeRegionSurvey : Theme
    {
        public bool SurveyClosed { get; set; }
    }

    public partial class ThemeGroupTask : Theme
    {
        public bool NoResetGroupTask { get; set; }
    }

    public partial class ThemeHeroDraw : Theme
    {
        /// <summary>
        /// Last local day settled; 0 = never.
        /// </summary>
        public int Days { get; set; }

        /// <summary>
        /// VipDrawTimes, DailyDrawTimes and LeftDrawTimes are independent counters, and
        /// ThemeWishDraw3 inherits them along with Days.
        /// </summary>
        public int VipDrawTimes { get; set; }

        public int DailyDrawTimes { get; set; }

        public int LeftDrawTimes { get; set; }

        public bool FreeDraw { get; set; }
    }

    public partial class ThemeWheel : Theme
    {
        /// <summary>
        /// Neither DData property has an initializer, so both are null on a new instance until set.
        /// </summary>
        public DData LuckData { get; set; }

        public DData BigRewardData { get; set; }

        public int SelectedRewardId { get; set; }
    }

    public partial class ThemeHeroBoostGift : Theme
    {
        public int SelectUnit { get; set; }
    }

    public partial class ThemeCustomGift : Theme
    {
        /// <summary>
        /// "{no}_{index}" -> pool id.
        /// </summary>
        public DData SelectCustom { get; set; }
    }

    public partial class IceSnowWish : Theme
    {
        public int SelectBonus { get; set; }
    }

    public partial class SpringOutingWish : Theme
    {
        public int SelectBonus { get; set; }
    }

    public partial class ThemeBoss : Theme
    {
        public int BattleUse { get; set; }

        public int BattleBuy { get; set; }

        /// <summary>
        /// The damage fields are long while the counters are int, so they can pass int's limit of
        /// 2147483647.
        /// </summary>
        public long BossDamage { get; set; }

        public int BossStep { get; set; }

        public long AccuDamage { get; set; }
    }

    public partial class AnniversaryGame : ThemeBoss
    {
        /// <summary>
        /// AnniversaryGame also carries ThemeBoss's BattleUse, BattleBuy, BossDamage, BossStep and
        /// AccuDamage.
        /// </summary>
        public int Camp { get; set; }

        public int JoinStage { get; set; }

        public int RoundScore { get; set; }
    }

    public partial class CarnivalDungeon : Theme
    {
        public int LastLevel { get; set; }

        public long MaxDamage { get; set; }
    }

    public partial class RallyRush : Theme
    {
        public static ThemeValue Bettings { get; } = new ThemeValue();

        public int BetCoin { get; set; }

        public int SeniorBetCoin { get; set; }

        public int DailyTimes { get; set; }
    }

    public partial class RallyMatch : Theme
    {
        /// <summary>
        /// Because Weaken and Arena are declared on RallyMatch, they are the very same keys for
        /// RallySingleMatch. Each theme instance still keeps its own entries.
        /// </summary>
        public static ThemeValue Weaken { get; } = new ThemeValue();

        public static ThemeValue Arena { get; } = new ThemeValue();

        public int JoinTimes { get; set; }
    }

    public partial class CarnivalCard : ThemeGame
    {
        /// <summary>
        /// CardFlag and CardValue are separate keys, so clearing one leaves the other's entries
        /// whole. The store's Clear ignores its max and empties every index.
        /// </summary>
        public static ThemeFlag CardFlag { get; } = new ThemeFlag();

        public static ThemeValue CardValue { get; } = new ThemeValue();

        /// <summary>
        /// Card type t at slot t + 1.
        /// </summary>
        public static ThemeValue DailyCardNum { get; } = new ThemeValue();

        public static ThemeValue TotalCardNum { get; } = new ThemeValue();

        /// <summary>
        /// Rank score: the score first, then the shorter play time (seconds, up to 9999).
        /// </summary>
        public static int BuildScore(int score, int time)
        {
            // Worked example: score 120 in 95 seconds gives 120 * 10000 + 9904 = 1209904, and any
            // time of 9999 or more adds 0. For times from 0 up, the time part stays within
            // 0..9999, so a higher score outranks any time and equal scores rank by the shorter
            // time. The product fits an int only while score is at most 214747.
            return score * 10000 + Math.Max(0, 9999 - time);
        }

        public int Level { get; set; }

        public int Score { get; set; }

        public int MaxScore { get; set; }

        public long PlayTime { get; set; }

        public long OverTime { get; set; }

        public int SerialTimes { get; set; }

        public int MaxSerialTimes { get; set; }

        public int MaxLevelJoinTimes { get; set; }
    }

    public partial class ValentineQuestion : Theme
    {
        public static ThemeFlag QuestionFlag { get; } = new ThemeFlag();

        public static ThemeValue QuestionValue { get; } = new ThemeValue();

        public static ThemeValue RandomList { get; } = new ThemeValue();

        public bool IsBalanced { get; set; }

        public int Score { get; set; }

        public int MaxScore { get; set; }

        public long PlayTime { get; set; }

        public long OverTime { get; set; }

        public int QuestionIndex { get; set; }

        /// <summary>
        /// ValentineQuestion keeps its own BuyTimes, JoinTimes and DailyScore rather than deriving
        /// from ThemeGame, so it has no TotalScore.
        /// </summary>
        public int BuyTimes { get; set; }

        public int JoinTimes { get; set; }

        public int DailyScore { get; set; }
    }

    public partial class YummyFlappy : ThemeGame
    {
    }

    public partial class DodgeBall : ThemeGame
    {
    }

    public partial class PaperKite : ThemeGame
    {
    }

    public partial class MidAutumnStack : Theme
    {
        /// <summary>
        /// MidAutumnStack and BossRelayBattle declare these counters directly on a Theme subclass,
        /// so they are not reachable through ThemeGame.
        /// </summary>
        public int BuyTimes { get; set; }

        public int JoinTimes { get; set; }

        public int DailyScore { get; set; }
    }

    public partial class BossRelayBattle : Theme
    {
        public int BuyTimes { get; set; }

        public int JoinTimes { get; set; }
    }

    public partial class YummySynthesis : ThemeScoreGame
    {
    }

    public partial class BubbleDragon : ThemeScoreGame
    {
    }

    public partial class ThemeJumpMapGame : ThemeScoreGame
    {
    }

    public partial class ThemeMergeBigWatermelon : ThemeScoreGame
    {
        public int Seed { get; set; }

        public int RunLevel { get; set; }

        public int RunShakePropTimes { get; set; }

        public int RunBuoyancyPropTimes { get; set; }

        public int RunShakePropBuyTimes { get; set; }

        public int RunBuoyancyPropBuyTimes { get; set; }
    }

    public partial class VoidClashBattle : Theme
    {
        public int JoinTimes { get; set; }

        /// <summary>
        /// storey * 100 + wave per line.
        /// </summary>
        public int NewLevel1 { get; set; }

        /// <summary>
        /// Uses the same encoding as NewLevel1: storey 7, wave 3 reads 703.
        /// </summary>
        public int NewLevel2 { get; set; }

        public int NewLevel3 { get; set; }

        public int NewScore1 { get; set; }

        public int NewScore2 { get; set; }

        public int NewScore3 { get; set; }

        public int MaxScore { get; set; }

        /// <summary>
        /// Sum of the three lines' levels.
        /// </summary>
        public int MaxLevel { get; set; }

        /// <summary>
        /// The four lists have no initializer and start null, unlike ThemeAssign's Normal and
        /// Thrones, which start empty.
        /// </summary>
        public List<int> Recommend { get; set; }

        public List<int> RecommendEx { get; set; }

        public List<int> Failure { get; set; }

        public List<int> AutoLevel { get; set; }
    }

    public partial class ThemeAssign : Theme
    {
        /// <summary>
        /// Unit IIDs placed in the normal slots.
        /// </summary>
        public List<long> Normal { get; set; } = new List<long>();

        /// <summary>
        /// Unit IIDs placed in the throne slots.
        /// </summary>
        public List<long> Thrones { get; set; } = new List<long>();

        /// <summary>
        /// Seconds carried from the last settle.
        /// </summary>
        public int BalanceValue { get; set; }

        /// <summary>
        /// Time of the last settle.
        /// </summary>
        public long BalanceTime { get; set; }
    }

    public partial class ThemeWelcomeBackBase : Theme
    {
        /// <summary>
        /// Day start of the return; 0 = settled.
        /// </summary>
        public long StartupTime { get; set; }

        /// <summary>
        /// Offline time the last return was based on.
        /// </summary>
        public long DownTime { get; set; }
    }

    public partial class ThemeWelcomeBackSign : ThemeWelcomeBackBase
    {
        /// <summary>
        /// A key apart from ThemeWelcomeBackDaily.LogInFlag, so the two types' login flags never
        /// mix.
        /// </summary>
        public static ThemeFlag LogInFlag { get; } = new ThemeFlag();
    }

    public partial class ThemeWelcomeBackDaily : ThemeWelcomeBackBase
    {
        public static ThemeFlag LogInFlag { get; } = new ThemeFlag();

        public int BattleChapter { get; set; }

        public int BattleLevel { get; set; }
    }
}
