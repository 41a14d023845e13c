/*
 * Covers the edge rules of the Games events: display payouts with carried seconds and a one-day
 * cap, question settles and day-task checks, week-card mails, survey formation, reward bounds,
 * refresh prices and payout checks, void clash stages, shop and team rules, and carnival scoring.
 * Like GamesJobTests it reloads the Games tables for each test and uses that class's Ranked,
 * Stages and Survey helpers.
 */
using System;
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Themes.Tests
{
    public class GamesRuleTests
    {
        private const int Day = DateMgr.DayTime;

        public GamesRuleTests()
        {
            Fixture.Load("Games");
        }

        [Fact]
        public void AssignBalanceCarriesSecondsCapsADayAndIdleOnlyMovesTime()
        {
            CarnivalDisplay display = Fixture.Add<CarnivalDisplay>(Fixture.NewRole(), 7140);
            int now = Fixture.Now;
            display.BalanceValue = 50;
            display.BalanceTime = now - 20;
            // 50 carried seconds plus 20 elapsed is 70: one minute at 4 gives ProgValue 4, and 10
            // seconds carry over.
            Assert.True(display.Balance(4));
            Assert.Equal((4, display.BalanceTime - now + 10), (display.ProgValue, display.BalanceValue));

            int carried = display.BalanceValue;
            display.BalanceTime = now - 600;
            // A product of 0 pays nothing and returns false, but BalanceTime still moves up to now
            // and the carry is kept.
            Assert.False(display.Balance(0));
            Assert.Equal((4, carried), (display.ProgValue, display.BalanceValue));
            Assert.True(display.BalanceTime >= now);

            display.BalanceTime = now - 3 * Day;
            // Three days back pay at most one day: 1440 minutes times 4, on top of the earlier 4.
            Assert.True(display.Balance(4));
            Assert.Equal(4 + 1440 * 4, display.ProgValue);

            display.BalanceTime = now + 1000;
            // A BalanceTime in the future returns false and is pulled back to no later than now.
            Assert.False(display.Balance(4));
            Assert.True(display.BalanceTime <= Fixture.Now);
        }

        [Fact]
        public void QuestionSettlesOnceAndPaysTheDayTaskOnlyWhenClaimable()
        {
            ThemeComponent component = SingleComponent<ThemeComponent>.Instance;
            Role role = Fixture.NewRole();
            ValentineQuestion q = Fixture.Add<ValentineQuestion>(role, 7130);
            q.GenerateAll();
            // Before any settle, day task 2 isn't finished.
            Assert.Equal("Activity_NotFinish", component.CheckBonusTask(role, 7130, 2));
            q.Score = 80;
            Assert.True(q.TryBalance());
            // A settled round can't be settled again; with no joins counted it pays no item but
            // records 80.
            Assert.False(q.TryBalance());
            Assert.Equal((0, 80), (role.GetItemNum(3005), q.ProgValue2));

            q.GenerateAll();
            q.JoinTimes = 1;
            q.Score = 30;
            // The true argument settles without paying: ProgValue is the round score 30, while
            // ProgValue2, MaxScore and the rank keep the best 80, and day task 2 becomes
            // claimable.
            Assert.True(q.TryBalance(true));
            Assert.Equal((0, 30, 80, 80), (role.GetItemNum(3005), q.ProgValue, q.ProgValue2, q.MaxScore));
            Assert.Equal(new[] { 80 }, GamesJobTests.Ranked(role, 7130, q.StartTime));
            Assert.Null(component.CheckBonusTask(role, 7130, 2));

            q.GenerateAll();
            // This settle pays the day task, so the check now returns Activity_Bonused; a later
            // round pays nothing more, leaving 7.
            Assert.True(q.TryBalance());
            Assert.Equal("Activity_Bonused", component.CheckBonusTask(role, 7130, 2));
            q.GenerateAll();
            q.TryBalance();
            Assert.Equal(7, role.GetItemNum(3005));

            // With the claim undone but EndTime reached, the check reports Activity_Expired, also
            // for a role without the event, and settling pays nothing.
            q.SetTaskBonused(2, false);
            q.EndTime = Fixture.Now;
            Assert.Equal("Activity_Expired", component.CheckBonusTask(role, 7130, 2));
            Assert.Equal("Activity_Expired", component.CheckBonusTask(Fixture.NewRole(), 7130, 2));
            q.GenerateAll();
            Assert.True(q.TryBalance());
            Assert.Equal(7, role.GetItemNum(3005));
        }

        [Fact]
        public void WeekCardMailsEachUnpaidDayOnceNumberedUpToItsDeadline()
        {
            int day = DateMgr.Game.GetDayStartTime();
            Role role = Fixture.NewRole();
            // Card 71's deadline is five days ahead, and card 72 was last paid two days ago.
            role.Charge.WeekCardDeadLines[71] = day + 5 * Day;
            role.Charge.WeekCardBalances[72] = day - 2 * Day;
            // Two daily updates mail each unpaid day once, yesterday and today; the second call
            // adds none.
            role.Themes.UpdateDaily();
            role.Themes.UpdateDaily();
            var mails = MailComponentSystem.GetMails(role.Guid);
            // Day numbers count back from a seven-day deadline: with the deadline five days ahead,
            // yesterday is six days before it, day 1, and today is day 2.
            Assert.Equal(new[] { ("Gold day 1", day - Day), ("Gold day 2", (long) day) }, mails.Select(m => (m.Content, m.SendTime)));
            Assert.All(mails, m => Assert.Equal(("Gold daily", 1001, 60), (m.Title, m.Attach.Single().ClassId, m.Attach[0].Amount)));
            Assert.Equal(day, role.Charge.GetWeekCardBalance(72));

            Role ended = Fixture.NewRole();
            ended.Charge.WeekCardDeadLines[71] = day - Day;
            ended.Charge.WeekCardBalances[72] = day - 3 * Day;
            ended.Themes.UpdateDaily();
            // A card that ended yesterday and was paid three days ago mails days 6 and 7 and
            // records yesterday as its last payment.
            Assert.Equal(new[] { "Gold day 6", "Gold day 7" }, MailComponentSystem.GetMails(ended.Guid).Select(m => m.Content));
            Assert.Equal(day - Day, ended.Charge.GetWeekCardBalance(72));
        }

        [Fact]
        public void SurveyRejectsBadFormationsAndHeroesOrShapesAlreadySent()
        {
            // Null, three ids, a repeated id and a 0 in a full formation are rejected, as is shape
            // -1.
            foreach (long[] bad in new[] { null, new long[] { 1, 2, 3 }, new long[] { 1, 1, 2, 3 }, new long[] { 0, 1, 2, 3 } })
            {
                Assert.Throws<ArgumentException>(() => RegionSurveyTaskData.ValidateFormation(bad, 0));
            }

            Assert.Throws<ArgumentException>(() => RegionSurveyTaskData.ValidateFormation(new long[] { 1, 2, 3, 4 }, -1));
            Role role = Fixture.NewRole();
            ThemeRegionSurvey survey = GamesJobTests.Survey(role);
            RegionSurveyTaskData a = survey.GetSurveyTask(1), b = survey.GetSurveyTask(2);
            long[] sent = { 1, 2, 3, 4 };
            RegionSurveyRewardSnapshot reward = role.PreviewRegionSurvey(survey, a, sent, 7);
            a.Dispatch(sent, 7, Fixture.Now, reward);
            Assert.True(survey.IsSurveyHeroAssigned(4) && survey.IsSurveyShapeAssigned(7) && !survey.IsSurveyHeroAssigned(5));
            // Hero 4 and shape 7 are taken by task a, hero 9 isn't owned and shape 8 isn't
            // unlocked, so each of these previews is refused.
            foreach ((long hero, int shape) in new[] { (4L, 0), (8L, 7), (9L, 0), (8L, 8) })
            {
                Assert.Throws<InvalidOperationException>(() => role.PreviewRegionSurvey(survey, b, new long[] { 5, 6, 7, hero }, shape));
            }

            // Four quality-1 heroes without a shape give 1200; a single hero is accepted only with
            // the last argument true, giving 1050.
            Assert.Equal(new long[] { 1200 }, role.PreviewRegionSurvey(survey, b, new long[] { 5, 6, 7, 8 }, 0).FinalAmounts);
            Assert.Equal(new long[] { 1050 }, role.PreviewRegionSurvey(survey, b, new long[] { 5, 0, 0, 0 }, 0, true).FinalAmounts);
            Assert.Throws<ArgumentException>(() => role.PreviewRegionSurvey(survey, b, new long[] { 5, 0, 0, 0 }, 0));
            survey.SurveyClosed = true;
            // A closed survey refuses any preview.
            Assert.Throws<InvalidOperationException>(() => role.PreviewRegionSurvey(survey, b, new long[] { 5, 6, 7, 8 }, 0));
        }

        [Fact]
        public void SurveyRewardIsBoundedRefreshesArePricedAndPayoutsChecked()
        {
            // The heroes' bonus percents are summed and the total bounded: +200 gives double, 2000
            // and 10; -95 gives 100 and 1 rather than 50; +10 gives 1100, and 5.5 comes out as 6.
            long[] Reward(params int[] heroes) => ThemeExtension.CalculateRegionSurveyReward(new[] { 1001, 1003 }, new long[] { 1000, 5 }, heroes, 0, 0).FinalAmounts;
            Assert.Equal(new long[] { 2000, 10 }, Reward(100, 100, 0, 0));
            Assert.Equal(new long[] { 100, 1 }, Reward(-95, 0, 0, 0));
            Assert.Equal(new long[] { 1100, 6 }, Reward(5, 5, 0, 0));

            Role role = Fixture.NewRole();
            ThemeRegionSurvey survey = GamesJobTests.Survey(role);
            int today = ThemeExtension.GetRegionSurveyDay();
            int Price(int count)
            {
                survey.GetSurveyRefresh(today).Count = count;
                return survey.GetRegionSurveyRefreshPrice(today);
            }

            // The first three refreshes of the day are free, the fourth costs 50 and later ones
            // 100; another day starts again at 0.
            Assert.Equal(new[] { 0, 0, 0, 50, 100, 100 }, Enumerable.Range(0, 6).Select(Price));
            Assert.Equal(0, survey.GetRegionSurveyRefreshPrice(today + Day));

            RegionSurveyTaskData a = survey.GetSurveyTask(1), b = survey.GetSurveyTask(2);
            long send = Fixture.Now;
            a.Dispatch(new long[] { 1, 2, 3, 4 }, 7, send, role.PreviewRegionSurvey(survey, a, new long[] { 1, 2, 3, 4 }, 7));
            b.Dispatch(new long[] { 5, 6, 7, 8 }, 0, send, role.PreviewRegionSurvey(survey, b, new long[] { 5, 6, 7, 8 }, 0));
            // A payout is refused before the task is ready, for the same task twice, and for a
            // task never dispatched.
            foreach ((RegionSurveyTaskData[] tasks, long cutoff) in new[] { (new[] { a }, send + 3599), (new[] { a, a }, send + 3600), (new[] { survey.GetSurveyTask(3) }, send + 3600) })
            {
                Assert.Throws<ArgumentException>(() => ThemeExtension.BuildRegionSurveyPayout(tasks, cutoff));
            }

            // Amounts of the same item merge, 1200 plus 1500 is 2700, whatever the task order.
            Assert.Equal(new[] { 1001, 2700 }, ThemeExtension.BuildRegionSurveyPayout(new[] { b, a }, send + 3600));
            // Tasks that finish after the event's EndTime are not closing, even at a later cutoff.
            survey.EndTime = (int) send + 1800;
            Assert.Empty(survey.GetRegionSurveyClosingTasks(send + 7200));
        }

        [Fact]
        public void VoidClashStageCountsThePassedStageTimes()
        {
            Role role = Fixture.NewRole();
            new Player(role);
            // An event without a battle row logs and starts nothing.
            VoidClashBattle none = Fixture.Add<VoidClashBattle>(role, 7171);
            none.OnStart();
            none.SaveVoidClashTeams();
            Assert.Equal((0, false), (none.ShareProgValue, role.ExistTeam(TeamType.VoidClashRecommend)));

            VoidClashBattle vc = Fixture.Add<VoidClashBattle>(role, 7170);
            for (int wave = 0; wave < 3; wave++)
            {
                // Creates the boss teams of the three waves.
                role.Teams.Create((int) TeamType.VoidClashBoss + wave);
            }

            // All four stages lie ahead, so none has passed and no team is saved to the profile.
            GamesJobTests.Stages(Day, 2 * Day, 3 * Day, 4 * Day);
            vc.StartVoidClash();
            vc.SaveVoidClashTeams();
            Assert.Equal(0, vc.ShareProgValue);
            Assert.Null(role.Profile.VoidClashTeam);

            // Two stages have passed, so ShareProgValue is 2, and the saved team holds data for
            // bosses 21 to 23 but not for 11.
            GamesJobTests.Stages(-2 * Day, -Day, Day, 2 * Day);
            vc.StartVoidClash();
            vc.SaveVoidClashTeams();
            Assert.Equal(2, vc.ShareProgValue);
            Assert.Equal(new[] { false, true, true, true }, new[] { 11, 21, 22, 23 }.Select(b => role.Profile.VoidClashTeam.QueryData(b.ToString()) != null));

            role.Profile.VoidClashTeam = null;
            // Once all four stages have passed, nothing is saved.
            GamesJobTests.Stages(-4 * Day, -3 * Day, -2 * Day, -Day);
            vc.StartVoidClash();
            vc.SaveVoidClashTeams();
            Assert.Equal(4, vc.ShareProgValue);
            Assert.Null(role.Profile.VoidClashTeam);

            int start = DateMgr.Game.GetDayStartTime();
            // Battles are forbidden from the start of the day until 6 hours in: the last second
            // before is included and 6*3600 is not.
            Assert.Equal((false, true, false), (ThemeExtension.IsVoidClashBattleForbiddenTime(start - 1),
                ThemeExtension.IsVoidClashBattleForbiddenTime(start + 6 * 3600 - 1), ThemeExtension.IsVoidClashBattleForbiddenTime(start + 6 * 3600)));
        }

        [Fact]
        public void VoidClashShopAndTeamRuleFollowTheBattle()
        {
            Role role = Fixture.NewRole();
            VoidClashBattle vc = Fixture.Add<VoidClashBattle>(role, 7170);
            // Battle shop 1 lists numbers 1 and 2; number 0 returns an empty string and number 1
            // lacks items.
            Assert.Equal(new[] { 1, 2 }, vc.GetVoidClashShops(1).Select(c => c.No));
            Assert.Equal((string.Empty, "NotEnough_Item"), (vc.VoidClashCheckShop(role, 1, 0), vc.VoidClashCheckShop(role, 1, 1)));
            role.AddReward(1003, 20, 0);
            Assert.Null(vc.VoidClashCheckShop(role, 1, 2));
            // After one buy on number 1, number 2 reports its limit; after a second, number 1 is
            // sold out.
            vc.AddProgress(1);
            Assert.Equal("Activity_ShopLimit", vc.VoidClashCheckShop(role, 1, 2));
            vc.AddProgress(1);
            Assert.Equal("Activity_Shopout", vc.VoidClashCheckShop(role, 1, 1));
            // Shop 2 is a data error unless the extra argument is 3.
            Assert.Equal(("Data_Error", "Data_Error", null), (vc.VoidClashCheckShop(role, 2, 1), vc.VoidClashCheckShop(role, 2, 1, 4), vc.VoidClashCheckShop(role, 2, 1, 3)));

            TeamEns line2 = role.Teams.Create((int) TeamType.VoidClashBoss2);
            TeamEns auto = role.Teams.Create((int) TeamType.VoidClashAuto);
            // While NewScore2 is nonzero, a line-2 boss team breaks the unit rule in both modes
            // and the auto team passes; at 0 the rule passes.
            vc.NewScore2 = 5;
            Assert.Equal(("VoidClash_Unit", "VoidClash_UnitEx", null), (line2.CheckVoidClashRule(false), line2.CheckVoidClashRule(true), auto.CheckVoidClashRule(false)));
            vc.NewScore2 = 0;
            Assert.Null(line2.CheckVoidClashRule(false));

            vc.EndTime = Fixture.Now;
            Assert.Equal("Activity_Expired", vc.VoidClashCheckShop(role, 1, 1));
        }

        [Fact]
        public void CarnivalScoresOnlyLevelThreeAndRanksOnlyABetterScore()
        {
            Role role = Fixture.NewRole();
            CarnivalCard card = Fixture.Add<CarnivalCard>(role, 7120);
            // Nothing can be settled before a board is generated.
            Assert.False(card.TryBalance());
            // Plays a full round of the given level with that score and play time, settles it and
            // returns ProgValue.
            int Round(int level, int score, int played)
            {
                card.Generate(level);
                Enumerable.Range(1, 4).ToList().ForEach(card.SetCardFinish);
                card.Score = score;
                card.PlayTime = Fixture.Now - played - 10;
                card.OverTime = Fixture.Now - 10;
                Assert.True(card.TryBalance());
                return card.ProgValue;
            }

            card.Generate(3);
            // A level-3 board deals two cards of value 3; IsMatch(0, 1) is false, and the board
            // can't settle before its cards are finished.
            Assert.Equal(2, Enumerable.Range(1, 4).Count(i => card.GetCardValue(i) == 3));
            Assert.False(card.IsMatch(0, 1));
            card.Score = 5;
            Assert.False(card.TryBalance());

            // ProgValue is score times 10000 plus 9999 minus the seconds played: 5 in 90 seconds
            // is 59909, and in 200 seconds 59799.
            Assert.Equal(59909, Round(3, 5, 90));
            Assert.Equal(59799, Round(3, 5, 200));
            // Level 3 keeps the better 59909 in ProgValue2 and the rank, claims no level and pays
            // no item.
            Assert.Equal((5, 59909, false, 0), (card.MaxScore, card.ProgValue2, card.IsBonused(3), role.GetItemNum(3005)));
            Assert.Equal(new[] { 59909 }, GamesJobTests.Ranked(role, 7120));
            // A score of 6 beats 5 whatever the time, so the rank moves to 69799.
            Round(3, 6, 200);
            Assert.Equal(new[] { 69799 }, GamesJobTests.Ranked(role, 7120));

            card.Generate(1);
            card.SetCardFinish(1);
            // Level-1 rounds settle here without a level claim or an item.
            Assert.True(card.TryBalance(true));
            Round(1, 0, 50);
            Assert.Equal((false, true, 0), (card.IsBonused(1), card.IsBalanced(), role.GetItemNum(3005)));

            card.Generate(1);
            // Added time stops at 1800 seconds after PlayTime: 1795 plus 10 is cut to 1800, and a
            // second add leaves it there.
            card.OverTime = card.PlayTime + 1795;
            card.TryAddTime(10);
            long capped = card.OverTime;
            card.TryAddTime(10);
            Assert.Equal((card.PlayTime + 1800, card.PlayTime + 1800), (capped, card.OverTime));
        }
    }
}
