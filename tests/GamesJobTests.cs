/*
 * Runs whole event flows on the Games tables: event items and week cards, vip group bits, the
 * carnival card board, question rounds, display payouts, rush bets, arena stars, void clash lines,
 * region survey tasks and the wheel. Ranked, Stages and Survey are shared with GamesRuleTests:
 * Ranked reads a role's scores from the ThemeComponent rank, Stages reloads event 7170's battle
 * row with stage times relative to now, and Survey builds a role with eight heroes and a survey
 * event that already has its tasks.
 */
using System.IO;
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Themes.Tests
{
    public class GamesJobTests
    {
        public GamesJobTests()
        {
            // xUnit builds a new instance for each test, so the Games tables are reloaded before
            // each one.
            Fixture.Load("Games");
        }

        /// <summary>The role's scores in the event's rank of that step time.</summary>
        internal static int[] Ranked(Role role, int id, long step = 0)
        {
            // Filters the whole rank of that step down to this role's entries, so an empty array
            // means the role isn't ranked.
            return SingleComponent<ThemeComponent>.Instance.GetRank(id, step).Where(e => e.Guid == role.Guid).Select(e => e.Score).ToArray();
        }

        /// <summary>Loads event 7170's void-clash table with its stages starting at these offsets from now.</summary>
        internal static void Stages(params int[] offsets)
        {
            // The row goes into a fresh temp directory so ConfigLoader.Load reads only this file,
            // and the directory is removed once loaded; each offset becomes an absolute time by
            // adding Fixture.Now.
            string dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "clash.json"), "{ \"Category\": \"VoidClashBattleConfigCategory\", \"Rows\": [ { \"Id\": 7170, " +
                "\"BossId\": [11, 12, 13, 21, 22, 23, 31, 32, 33], \"StageTimes\": [" + string.Join(", ", offsets.Select(o => Fixture.Now + o)) + "] } ] }");
            ConfigLoader.Load(dir);
            Directory.Delete(dir, true);
        }

        /// <summary>A survey with its tasks given; heroes 1..4 are of quality 3, heroes 5..8 of quality 1, shape 7 unlocked.</summary>
        internal static ThemeRegionSurvey Survey(Role role)
        {
            for (long i = 1; i <= 8; i++)
            {
                // Every unit has UnitId 11; only Quality differs, so reward differences between
                // heroes come from quality.
                role.Units[i] = new UnitEns { IID = i, UnitId = 11, Quality = i <= 4 ? 3 : 1, Type = (int) UnitType.Hero };
            }

            role.ShapeContainer[7] = new ShapeEns { Star = 2 };
            ThemeRegionSurvey survey = Fixture.Add<ThemeRegionSurvey>(role, 7180);
            // EnsureRegionSurvey gives the new event its tasks; calling it again keeps the same
            // tasks.
            ThemeExtension.EnsureRegionSurvey(survey);
            return survey;
        }

        [Fact]
        public void EventItemGoesToTheFirstEventHeldAndWeekCardsAreSeparateItems()
        {
            Role role = Fixture.NewRole();
            role.Daily.Day = 5;
            ThemeShop first = Fixture.Add<ThemeShop>(role, 7101);
            ThemeShop second = Fixture.Add<ThemeShop>(role, 7102);
            // The event item goes to the event added first, while the bag also holds the 5 of item
            // 3001.
            role.AddThemeItem(3001, 5, "test");
            Assert.Equal((5, 0, 5), (first.ProgValue, second.ProgValue, role.GetItemNum(3001)));
            // With the first event removed, 3001 goes to the second; 3002 added through
            // AddThemeItem leaves the bag count at 0.
            role.Themes.Remove(first.Index);
            role.AddThemeItem(3001, 2, "test");
            role.AddThemeItem(3002, 4, "test");
            Assert.Equal((2, 0), (second.ProgValue, role.GetItemNum(3002)));

            // The two week-card calls leave two separate 3002 entries, each with Num 1 and
            // WeekCardStartTime 5, the value set in Daily.Day.
            role.AddWeekCard(3002, 2, "test");
            role.AddWeekCard(3002, 0, "test");
            Assert.Equal(2, role.GetItemNum(3002));
            Assert.Equal(new[] { (5, 1), (5, 1) }, role.Items.Values.Where(i => i.ClassId == 3002).Select(i => (i.WeekCardStartTime, i.Num)));
        }

        [Fact]
        public void VipGroupBitsAndLevelKeysFindTheirEntry()
        {
            ThemeLevelVip vip = Fixture.Add<ThemeLevelVip>(Fixture.NewRole(), 7110);
            // Group bits are 1 shifted by the group: SetBuyGroupVip(2) gives 4 and SetGroupVip(3)
            // gives 8, while SetGroupVip(0) leaves 8 unchanged.
            vip.SetBuyGroupVip(2);
            vip.SetGroupVip(3);
            vip.SetGroupVip(0);
            Assert.Equal((4, 8, true, false), (vip.BuyGroupVip, vip.GroupVip, vip.IsGroupVip(3), vip.IsGroupVip(2)));
            // The level key joins group and number, 3 and 2 give 3002, and splits back into both.
            int no = vip.GetLevelVipNo(3, 2);
            Assert.Equal((3002, 3, 2), (no, vip.GetVipGroup(no), vip.GetVipNo(no)));
            // Entry 3002 finishes at ProgValue 50, not at 49.
            vip.ProgValue = 49;
            Assert.False(vip.IsFinish(no));
            vip.ProgValue = 50;
            Assert.True(vip.IsFinish(no));
        }

        [Fact]
        public void CarnivalBoardIsClearedContinuedAndSettledWithTheLevelReward()
        {
            Role role = Fixture.NewRole();
            CarnivalCard card = Fixture.Add<CarnivalCard>(role, 7120);
            card.BuyTimes = 1;
            // With BuyTimes 1 the max is 4, and joining closes 10800 seconds, three hours, before
            // EndTime.
            Assert.Equal((4, card.EndTime - 10800L), (card.GetMaxTimes(), card.GetJoinLimitTime()));
            card.Generate(1);
            // A level-1 board runs 60 seconds; before all four cards are finished it can't be
            // settled, timed out or continued.
            Assert.Equal(60, card.OverTime - card.PlayTime);
            Assert.False(card.IsBalanced() || card.IsTimeout() || card.TryContinue());
            Enumerable.Range(1, 4).ToList().ForEach(card.SetCardFinish);

            long over = card.OverTime;
            // Continuing adds 10 seconds to OverTime and resets the finish count, and exactly one
            // of cards 2 to 4 pairs with card 1.
            Assert.True(card.TryContinue());
            Assert.Equal((over + 10, 0), (card.OverTime, card.GetCardTotalFinish(4)));
            Assert.Single(Enumerable.Range(2, 3), i => card.IsMatch(1, i));
            Enumerable.Range(1, 4).ToList().ForEach(card.SetCardFinish);

            // Settling the cleared board claims level 1, pays 10 of item 3005, clears card values
            // and moves on to level 2.
            Assert.True(card.TryBalance());
            Assert.Equal((true, true, 10, 0), (card.IsBalanced(), card.IsBonused(1), role.GetItemNum(3005), card.GetCardValue(1)));
            Assert.Equal(2, card.GetNextLevel());
            Assert.False(card.IsAutoChallengeUnlocked());

            // AddAutoCardNum(3) reads back as 1 in daily slot 0, 0 in daily slot 1, 1 in total
            // slot 0, and MaxSerialTimes 2.
            card.AddAutoCardNum(3);
            Assert.Equal((1, 0, 1, 2), (card.GetDailyCardNum(0), card.GetDailyCardNum(1), card.GetTotalCardNum(0), card.MaxSerialTimes));
        }

        [Fact]
        public void QuestionRoundIsDealtAnsweredAndSettledWithTheDayTask()
        {
            Role role = Fixture.NewRole();
            ValentineQuestion q = Fixture.Add<ValentineQuestion>(role, 7130);
            // GenerateAll deals a 10-second round at question 1, with values 41 to 43 and a
            // shuffled list of 1 to 4.
            q.GenerateAll();
            Assert.Equal((10, 1, false), (q.OverTime - q.PlayTime, q.QuestionIndex, q.IsBalanced));
            Assert.Equal(new[] { 41, 42, 43 }, Enumerable.Range(1, 3).Select(q.GetQuestionValue).OrderBy(v => v));
            Assert.Equal(new[] { 1, 2, 3, 4 }, Enumerable.Range(1, 4).Select(q.GetRandomList).OrderBy(v => v));
            q.SetQuestionFinish(1);
            // With question 1 finished, TryContinue(1, 3) succeeds and (3, 3) fails; one of three
            // counts as finished.
            Assert.True(q.TryContinue(1, 3));
            Assert.False(q.TryContinue(3, 3));
            Assert.Equal((1, false), (q.GetQuestionTotalFinish(3), q.IsTimeout()));

            q.Score = 50;
            q.JoinTimes = 1;
            // With Score 50 and one join, settling records 50 as MaxScore and ProgValue2, pays 7
            // of item 3005 through day task 2 and ranks 50 under the round's StartTime.
            Assert.True(q.TryBalance());
            Assert.Equal((50, 50, 7, true), (q.MaxScore, q.ProgValue2, role.GetItemNum(3005), q.IsTaskBonused(2)));
            Assert.Equal(new[] { 50 }, Ranked(role, 7130, q.StartTime));
            // Settling also clears the question values and finish flags.
            Assert.Equal((true, 0, false), (q.IsBalanced, q.GetQuestionValue(1), q.IsQuestionFinish(1)));
        }

        [Fact]
        public void DisplayPaysItsPlacedUnitsPerWholeMinute()
        {
            Role role = Fixture.NewRole();
            role.Units[1] = new UnitEns { IID = 1, Quality = 1 };
            role.Units[2] = new UnitEns { IID = 2, Quality = 2 };
            CarnivalDisplay display = Fixture.Add<CarnivalDisplay>(role, 7140);
            display.Normal.AddRange(new long[] { 1, 0 });
            display.Thrones.Add(2);
            // The test expects a product of 4 from unit 1 on a normal seat and unit 2 on a throne,
            // with an empty 0 seat among the normals.
            Assert.Equal(4, display.GetProduct());
            int before = Fixture.Now;
            // 150 seconds back is two whole minutes at 4 each, so ProgValue is 8, and 30 seconds
            // carry into BalanceValue; the expected value allows for BalanceTime landing after
            // before.
            display.BalanceTime = before - 150;
            Assert.True(display.Balance());
            Assert.Equal((8, display.BalanceTime - before + 30), (display.ProgValue, display.BalanceValue));
        }

        [Fact]
        public void RushBetsAreCountedClearedAndLeftCoinsRanked()
        {
            Role role = Fixture.NewRole();
            RallyRush rush = Fixture.Add<RallyRush>(role, 7150);
            Assert.False(rush.HasBetCoin());
            // Three slots are bet: GetBetting(30) returns 3 while GetTotalBetting counts 2.
            rush.SetBetting(1, 2);
            rush.SetBetting(30, 3);
            rush.SetBetting(31, 1);
            Assert.Equal((3, 2), (rush.GetBetting(30), rush.GetTotalBetting()));
            rush.ClearBetting();
            Assert.Equal((0, 0), (rush.GetBetting(30), rush.GetTotalBetting()));
            rush.BetCoin = 4;
            rush.SeniorBetCoin = 2;
            rush.ProgValue2 = 100;
            Assert.Equal((true, 6), (rush.HasBetCoin(), rush.GetTotalBetCoin()));
            // Recycling the 6 coins raises ProgValue2 from 100 to 1700, and the rank holds that
            // value.
            rush.RecycleRushCoin();
            Assert.Equal(1700, rush.ProgValue2);
            Assert.Equal(new[] { 1700 }, Ranked(role, 7150));
        }

        [Fact]
        public void ArenaKeepsBestStarsUnlocksRoundsAndPricesFromTables()
        {
            RallyMatch match = Fixture.Add<RallyMatch>(Fixture.NewRole(), 7160);
            // The arena key is round times 100 plus arena: 3 and 7 give 307.
            Assert.Equal(307, ThemeExtension.GetArenaKey(3, 7));
            match.SetArena(1, 3, 2);
            // A worse result doesn't lower the best stars, so arena 3 stays at 2 and round 1
            // totals 2.
            match.SetArena(1, 3, 1);
            match.SetArena(2, 1, 3);
            Assert.Equal((2, 2), (match.GetArena(1, 3), match.GetMatchRoundStar(1)));
            Assert.False(match.CheckRoundUnlock(2));
            // A star on arena 7 lifts round 1 enough to unlock round 2 but not round 3.
            match.SetArena(1, 7, 1);
            Assert.True(match.CheckRoundUnlock(2));
            Assert.False(match.CheckRoundUnlock(3));

            match.AddWeaken(2, 3);
            // AddWeaken without a count adds one, then 2 more makes 3; the pair order matters, so
            // (3, 2) stays 0, and ClearWeaken(3) clears (2, 3).
            match.AddWeaken(2, 3, 2);
            Assert.Equal((3, 0), (match.GetWeaken(2, 3), match.GetWeaken(3, 2)));
            match.ClearWeaken(3);
            Assert.Equal(0, match.GetWeaken(2, 3));

            // Challenge cost is 10 at zero joins and 20 at five; the weaken cost is 5 by default
            // and 8 for 1 and for 4.
            Assert.Equal((10, 5, 8, 8), (match.GetChallengeCost(), match.GetWeakenCost(), match.GetWeakenCost(1), match.GetWeakenCost(4)));
            match.JoinTimes = 5;
            Assert.Equal(20, match.GetChallengeCost());
            Assert.True(match.IsCrossMatch());
            Assert.False(new RallySingleMatch().IsCrossMatch());
        }

        [Fact]
        public void VoidClashStartsItsLinesAndRestoresTheStageTeams()
        {
            // Only the first of the four stage times has passed, so ShareProgValue becomes 1.
            Stages(-DateMgr.DayTime, DateMgr.DayTime, 2 * DateMgr.DayTime, 3 * DateMgr.DayTime);
            Role role = Fixture.NewRole();
            new Player(role);
            role.Profile.TowerLevel = 30;
            role.Records[(RecordType.VoidClash, 12)] = 500;
            role.AddReward(3003, 4, 0);
            role.Units[5] = new UnitEns { IID = 5, UnitId = 11 };
            VoidClashBattle vc = Fixture.Add<VoidClashBattle>(role, 7170);
            TeamEns boss = role.Teams.Create((int) TeamType.VoidClashBoss);
            boss.UnitUp(2, role.Units[5]);
            boss.SetShape(3);
            // Saved while the boss team holds unit 5 in slot 2 and shape 3, then cleared, so the
            // start has to restore both.
            vc.SaveVoidClashTeams();
            boss.UnitDown(2);
            boss.SetShape(0);

            // Starting takes all 4 of item 3003 and creates the recommend, extra recommend and
            // auto teams.
            vc.StartVoidClash();
            Assert.Equal((1, 0, 2, 3), (vc.ShareProgValue, role.GetItemNum(3003), boss.IID2Slot[5], boss.Shape));
            Assert.True(role.ExistTeam(TeamType.VoidClashRecommend) && role.ExistTeam(TeamType.VoidClashRecommendEx) && role.ExistTeam(TeamType.VoidClashAuto));
            // The recommend levels start 199, 250, 199, and the extra set equals the main one.
            Assert.Equal(new[] { 199, 250, 199 }, vc.Recommend.Take(3));
            Assert.Equal(vc.Recommend, vc.RecommendEx);
            Assert.Equal((50, 12, 21), (vc.GetVoidClashAutoLevel(9), vc.GetVoidClashBossId(2), vc.GetVoidClashBossId(2, 1)));
            Assert.Equal((199, 0), vc.GetVoidClashNewBattleLevel(1, 1));

            // AddVoidClashNewLevel(1, 5, 3) reads back as (4, 0), and (2, 2, 1) as (1, 2).
            vc.AddVoidClashNewLevel(1, 5, 3);
            vc.AddVoidClashNewLevel(2, 2, 1);
            Assert.Equal(((4, 0), (1, 2)), (vc.GetVoidClashNewLevel(1), vc.GetVoidClashNewLevel(2)));
            // The score is stored each time, but SetVoidClashNewScore returns true only when it
            // beats the best, so the current score is 10 and the max stays 30.
            Assert.True(vc.SetVoidClashNewScore(1, 30));
            Assert.False(vc.SetVoidClashNewScore(1, 10));
            Assert.Equal((10, 30), (vc.GetVoidClashNewScore(), vc.GetVoidClashMaxScore()));
            Assert.Equal(((6, 2), 602, (3, 2)), (vc.GetVoidClashMaxLevel(), vc.GetTaskProgValue(109), vc.GetScoreTaskProg()));
        }

        [Fact]
        public void SurveyTaskIsDispatchedReadiedAndPaidOnce()
        {
            Role role = Fixture.NewRole();
            ThemeRegionSurvey survey = Survey(role);
            // Areas come back in the order 6, 2, 3, 4, 5, 1, and six tasks are idle with config
            // 101, clue 1 and today's survey day.
            Assert.Equal(new[] { 6, 2, 3, 4, 5, 1 }, survey.GetSurveyAreas().Select(a => a.Id));
            RegionSurveyTaskData[] tasks = survey.GetSurveyTasks().ToArray();
            Assert.Equal(new long[] { 1, 2, 3, 4, 5, 6 }, tasks.Select(t => t.InstanceId).OrderBy(i => i));
            Assert.All(tasks, t => Assert.Equal((101, 1, ThemeExtension.GetRegionSurveyDay(), RegionSurveyTaskState.Idle),
                (t.TaskConfigId, t.ClueConfigId, t.Day, t.GetState(Fixture.Now))));
            ThemeExtension.EnsureRegionSurvey(survey);
            // EnsureRegionSurvey on a survey that already has tasks leaves them unchanged.
            Assert.Equal(tasks, survey.GetSurveyTasks());

            RegionSurveyTaskData task = survey.GetSurveyTask(1);
            long[] heroes = { 1, 2, 3, 4 };
            // Four quality-3 heroes with shape 7 preview a reward of 1500.
            RegionSurveyRewardSnapshot reward = role.PreviewRegionSurvey(survey, task, heroes, 7);
            Assert.Equal(new long[] { 1500 }, reward.FinalAmounts);
            long send = Fixture.Now;
            task.Dispatch(heroes, 7, send, reward);
            // A survey lasts 3600 seconds: at 3599 it is still Surveying and at 3600 Ready, and
            // only a ready task is closing.
            Assert.Equal((RegionSurveyTaskState.Surveying, RegionSurveyTaskState.Ready), (task.GetState(send + 3599), task.GetState(send + 3600)));
            Assert.Empty(survey.GetRegionSurveyClosingTasks(send + 3599));
            RegionSurveyTaskData[] closing = survey.GetRegionSurveyClosingTasks(send + 3600);
            Assert.Equal(new[] { task }, closing);
            // The payout is a flat list of item id then amount.
            Assert.Equal(new[] { 1001, 1500 }, ThemeExtension.BuildRegionSurveyPayout(closing, send + 3600));
        }

        [Fact]
        public void WheelCountsLuckAndLimitsBigRewards()
        {
            ThemeWheel wheel = Fixture.Add<ThemeWheel>(Fixture.NewRole(), 7190);
            Assert.Equal(0, wheel.GetWheelLuck(1));
            // SetWheelLuck(0, 9) is dropped, so slot 0 stays 0; AddWheelLuck returns the new luck,
            // 4 plus 2 is 6, and a third argument of 7 caps 6 plus 5 at 7.
            wheel.SetWheelLuck(1, 4);
            wheel.SetWheelLuck(0, 9);
            Assert.Equal((6, 7, 0), (wheel.AddWheelLuck(1, 2), wheel.AddWheelLuck(1, 5, 7), wheel.GetWheelLuck(0)));
            Assert.Same(ThemeWheelDrawConfigCategory.Instance, wheel.GetWheelDrawConfigCategory());
            Assert.Null(wheel.GetSelectedWheelConfig());
            wheel.SelectedRewardId = 2;
            // Reward 2 belongs to group 1, its wheel config's Cond2 is 2, and the big-reward limit
            // is 2 for slot 1 and 1 for slot 3.
            Assert.Equal((1, 2, 2, 1), (wheel.GetSelectedRewardConfig().Group, wheel.GetSelectedWheelConfig().Cond2, wheel.GetBigRewardLimit(1), wheel.GetBigRewardLimit(3)));
            Assert.Equal(2, wheel.AddBigRewardTimes(1, 2));
            Assert.Equal((2, true, false, false), (wheel.GetBigRewardTimes(1), wheel.IsBigRewardLimited(1), wheel.IsBigRewardLimited(2), wheel.IsBigRewardLimited(3)));
            Assert.True(wheel.HasSelectableBigReward());
            // After slot 2 reaches two times a selectable reward remains; once slot 3 takes its
            // one allowed time, none is left.
            wheel.AddBigRewardTimes(2);
            wheel.AddBigRewardTimes(2);
            Assert.True(wheel.HasSelectableBigReward());
            wheel.AddBigRewardTimes(3);
            Assert.False(wheel.HasSelectableBigReward());
        }
    }
}
