/*
 * Pins the edge rules of the same themes: thresholds, caps, bad input and resets, each checked at
 * values on both sides of a limit. ReturnSign and SettleDraw build a role and theme in a chosen
 * state and run OnStart or the daily update, so a test can compare the settled fields in one
 * assertion. The "Misc" data is reloaded before each test. The offsets offline, daysAgo and the
 * Fixture.Add times count back from Fixture.Now or from the current local day.
 */
using System;
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Themes.Tests
{
    public class MiscRuleTests
    {
        /// <summary>
        /// One day in DateMgr's time units, used to build the offsets below.
        /// </summary>
        private const int Day = DateMgr.DayTime;

        public MiscRuleTests()
        {
            Fixture.Load("Misc");
        }

        /// <summary>
        /// offline is added to Fixture.Now, so a negative value means the role went offline in the
        /// past. downTime is stored on the sign before OnStart, which decides the return.
        /// </summary>
        private static ThemeWelcomeBackSign ReturnSign(int level, int offline, long downTime = 0)
        {
            Role role = Fixture.NewRole(level);
            role.Figure.LastOfflineTime = Fixture.Now + offline;
            ThemeWelcomeBackSign sign = Fixture.Add<ThemeWelcomeBackSign>(role, 1);
            sign.DownTime = downTime;
            sign.OnStart();
            return sign;
        }

        [Fact]
        public void WelcomeBackReturnNeedsLevel60TenDaysOfflineAndNewerOffline()
        {
            // Level 60 and ten days offline set StartupTime to today's day start. Nine days
            // offline, level 59, or a DownTime as recent as the last offline each leave it at 0.
            Assert.Equal(DateMgr.Game.GetDayStartTime(), ReturnSign(60, -10 * Day).StartupTime);
            Assert.Equal(0, ReturnSign(60, -9 * Day).StartupTime);
            Assert.Equal(0, ReturnSign(59, -10 * Day).StartupTime);
            Assert.Equal(0, ReturnSign(60, -10 * Day, Fixture.Now - 10 * Day).StartupTime);

            // A return clears a shop's purchase counts, kept by entry No.
            Role role = Fixture.NewRole(60);
            role.Figure.LastOfflineTime = Fixture.Now - 10 * Day;
            ThemeWelcomeBackShop shop = Fixture.Add<ThemeWelcomeBackShop>(role, 29);
            // Entry 1 gets 2 purchases and entry 2 gets one before the return's OnStart resets
            // both counts.
            shop.AddProgress(1, 2);
            shop.AddProgress(2);
            shop.OnStart();
            Assert.Equal((0, 0), (shop.GetQuantity(1), shop.GetQuantity(2)));
        }

        [Fact]
        public void WelcomeBackWindowIsTenDaysAndMailsUnclaimedSignsOnce()
        {
            // Offline twenty days, so the window opens. Logins are flagged for days 2 and 3, and
            // day 2 is claimed. Nine days later the window is still open; at ten it closes.
            ThemeWelcomeBackSign sign = ReturnSign(60, -20 * Day);
            ThemeWelcomeBackSign.LogInFlag.Set(sign, 3, true);
            ThemeWelcomeBackSign.LogInFlag.Set(sign, 2, true);
            sign.SetBonused(2);
            sign.StartupTime -= 9 * Day;
            Assert.True(sign.IsInStartupState());
            Assert.Null(sign.CheckSignReward(3));
            Assert.Equal("Activity_Bonused", sign.CheckSignReward(2));
            sign.StartupTime -= Day;
            Assert.False(sign.IsInStartupState());

            // Closing sends exactly one mail with the unclaimed days 1 and 3, (1001, 10) and
            // (1002, 5), and marks both days claimed.
            sign.OnDailyUpdateWelcomeBack();
            sign.WelcomeBackOver();
            Mail mail = MailComponentSystem.GetMails(sign.Domain.Guid).Single();
            Assert.Equal(new[] { (1001, 10), (1002, 5) }, mail.Attach.Select(b => (b.ClassId, b.Amount)));
            Assert.True(sign.IsBonused(1) && sign.IsBonused(3));

            // A new ten-day absence reopens the window on the next daily update with the flags
            // reset, so day 1 is open and day 3 is Data_Error again.
            sign.Domain.Figure.LastOfflineTime = Fixture.Now - 10 * Day;
            sign.OnDailyUpdateWelcomeBack();
            Assert.Null(sign.CheckSignReward(1));
            Assert.Equal("Data_Error", sign.CheckSignReward(3));
        }

        [Fact]
        public void WelcomeBackDailyPaysExploreOutputPerUnclaimedDay()
        {
            Role role = Fixture.NewRole(60);
            role.Figure.LastOfflineTime = Fixture.Now - 10 * Day;
            // Chapter 2, level 2 gives daily amounts of 1440 × 4 and 1440 × 6, where 1440 is the
            // number of minutes in a day.
            role.Profile.BattleChapter = 2;
            role.Profile.BattleLevel = 2;
            ThemeWelcomeBackDaily daily = Fixture.Add<ThemeWelcomeBackDaily>(role, 3);
            daily.OnStart();
            Assert.Equal(new[] { (1001, 1440 * 4), (1003, 1440 * 6) }, daily.GetWelcomeBackDailyBonus().Select(b => (b.ClassId, b.Amount)));

            // Two days back with nothing claimed doubles the first amount to 2 × 1440 × 4.
            // Claiming day 1 leaves one day owed.
            daily.StartupTime -= 2 * Day;
            daily.OnDailyUpdateWelcomeBack();
            Assert.Equal(2 * 1440 * 4, daily.GetWelcomeBackDailyBonus()[0].Amount);
            daily.SetBonused(1);
            Assert.Equal(1440 * 4, daily.GetWelcomeBackDailyBonus()[0].Amount);
            // Only the daily theme is added here, and IsInThemeWelcomeBack is false.
            Assert.False(new Player(role).IsInThemeWelcomeBack());
        }

        [Fact]
        public void CustomGiftRejectsBadSlotsPoolsLevelsAndLocks()
        {
            // At level 19 with no unlock, every list gives Data_Error: null, empty, slot 0 or 3,
            // unknown pool 99, and pools 12 or 13 on slot 2. Entry 9 fails too.
            Role role = Fixture.NewRole(19);
            Player player = new Player(role);
            ThemeCustomGift gift = Fixture.Add<ThemeCustomGift>(role, 4);
            Assert.All(new[] { null, new int[0], new[] { 0, 11 }, new[] { 3, 11 }, new[] { 2, 11 }, new[] { 1, 99 }, new[] { 2, 12 }, new[] { 2, 13 } },
                list => Assert.Equal("Data_Error", gift.CheckSetCustom(1, list, player)));
            Assert.Equal("Data_Error", gift.CheckSetCustom(9, new[] { 1, 11 }, player));
            // Unlock 5 and level 20 make pools 13 and 12 on slot 2 acceptable. An unset slot
            // yields no bonus, and slot 0 stores no pool.
            player.Unlocks.Add(5);
            role.Level = 20;
            Assert.Null(gift.CheckSetCustom(1, new[] { 2, 13, 2, 12 }, player));
            Assert.Null(gift.GetCustomBonus(1, 1));
            gift.SetCustom(1, 0, 11);
            Assert.Null(gift.GetCustomPool(1, 0));
        }

        private static ThemeHeroDraw SettleDraw(int daysAgo, int left, bool vip = false)
        {
            Role role = Fixture.NewRole();
            ThemeHeroDraw draw = Fixture.Add<ThemeHeroDraw>(role, 6);
            // A negative daysAgo leaves Days at 0, a theme never settled; otherwise Days is that
            // many local days before today. Every call starts with 5 draws already made that day.
            draw.Days = daysAgo < 0 ? 0 : DateMgr.Game.GetLocalDay() - daysAgo;
            draw.LeftDrawTimes = left;
            draw.DailyDrawTimes = 5;
            draw.IsVip = vip;
            role.Themes.UpdateDaily();
            return draw;
        }

        [Fact]
        public void HeroDrawBanksMissedDaysUpTo140()
        {
            // The expected values fit 20 per day, less the 5 drawn on the last day: three days
            // give 15 + 20 + 20 = 55. One day adds 15 to 130 and two add 35 to 125, both capped at
            // 140. VIP adds 30, so 55 + 20 + 30 = 105.
            ThemeHeroDraw vip = SettleDraw(3, 0, true);
            Assert.Equal((DateMgr.Game.GetLocalDay(), 55, 30, 105), (vip.Days, vip.LeftDrawTimes, vip.VipDrawTimes, vip.GetLeftDrawTimes()));
            Assert.Equal((140, 140), (SettleDraw(1, 130).LeftDrawTimes, SettleDraw(2, 125).LeftDrawTimes));
            // Never settled, nothing is banked and Days stays 0. Settled today, nothing is added.
            // GetLeftDrawTimes still adds the 20 bonus in both cases.
            ThemeHeroDraw never = SettleDraw(-1, 1);
            Assert.Equal((0, 1, 21), (never.Days, never.LeftDrawTimes, never.GetLeftDrawTimes()));
            ThemeHeroDraw same = SettleDraw(0, 0);
            Assert.Equal((0, 20), (same.LeftDrawTimes, same.GetLeftDrawTimes()));
            // ThemeWishDraw3 reports 0 regardless of LeftDrawTimes, and a theme starting tomorrow
            // gives no VIP bonus.
            Assert.Equal(0, new ThemeWishDraw3 { LeftDrawTimes = 5 }.GetLeftDrawTimes());
            Assert.Equal(0, new ThemeHeroDraw { StartTime = Fixture.Now + Day }.GetVipBonusDrawTimes());
        }

        [Fact]
        public void LevelRewardsReadTheBestScoreOfTheirGroup()
        {
            var yummy = new YummySynthesis { MaxScore1 = 10, MaxScore2 = 20, MaxScore3 = 30 };
            var bubble = new BubbleDragon { MaxScore1 = 10, MaxScore2 = 20, MaxScore3 = 30 };
            var jump = new ThemeJumpMapGame { MaxScore1 = 10, MaxScore2 = 20, MaxScore3 = 30 };
            var melon = new ThemeMergeBigWatermelon { MaxScore1 = 10, MaxScore2 = 20, MaxScore3 = 30 };
            // With best scores of 10, 20 and 30, each of the four games allows levels 2 and 3
            // only. Levels 1, 4, 5 and unknown 9 are refused.
            foreach (Func<int, bool> canBonus in new Func<int, bool>[] { yummy.CheckCanBonus, bubble.CheckCanBonus, jump.CheckCanBonus, melon.CheckCanBonus })
            {
                Assert.Equal(new[] { false, true, true, false, false, false }, new[] { 1, 2, 3, 4, 5, 9 }.Select(canBonus));
            }
        }

        [Fact]
        public void TohnoSweepNeedsThreeStarsASweepLeftAndDiamonds()
        {
            Role role = Fixture.NewRole();
            ThemeTohnoTower tower = Fixture.Add<ThemeTohnoTower>(role, 10, -2 * Day);
            // Two days after the start, levels 1 and 2 are open. 0b1011 counts as full stars and
            // 0b101 does not.
            Assert.Equal(new[] { true, true, false, false }, new[] { 1, 2, 3, 9 }.Select(tower.CheckTohnoTowerUnlock));
            tower.SetTohnoTowerFlagValue(1, 0b1011);
            tower.SetTohnoTowerFlagValue(2, 0b101);
            Assert.Null(tower.CheckTohnoTowerSweep(1));
            Assert.Equal("Theme_TohnoTower_NoFullStar", tower.CheckTohnoTowerSweep(2));
            // 19 diamonds fall short with ProgValue 2, though 10 were enough at ProgValue 1. At
            // ProgValue 10, even 1019 diamonds give NoCount.
            role.AddItem(Role.DiamondClassId, 19, "test", 0);
            tower.ProgValue = 2;
            Assert.Equal("NotEnough_Diamond", tower.CheckTohnoTowerSweep(1));
            tower.ProgValue = 10;
            role.AddItem(Role.DiamondClassId, 1000, "test", 0);
            Assert.Equal("Theme_TohnoTower_NoCount", tower.CheckTohnoTowerSweep(1));
        }

        [Fact]
        public void NewSpringSignCountsFlagsClaimsAndDaysBeforeCreation()
        {
            Role role = Fixture.NewRole();
            role.CreateTime = Fixture.Now;
            // Created now, with the theme opened three days before today's start. Days 0 to 2 are
            // open and day 3 is not. Step 3 is met, and the two claims lift the reachable step to
            // 4.
            int start = DateMgr.Game.GetDayStartTime() - 3 * Day;
            ThemeNewSpringSign sign = Fixture.Add<ThemeNewSpringSign>(role, 14, start - Fixture.Now);
            sign.OnStart();
            Assert.Equal(new[] { true, true, true, false }, new[] { 0, 1, 2, 3 }.Select(sign.CheckDailyReward));
            Assert.True(sign.CheckStepReward(3));
            Assert.False(sign.CheckStepReward(4));
            sign.SetBonused(1);
            sign.SetBonused(7);
            Assert.True(sign.CheckStepReward(4));
            Assert.False(sign.CheckStepReward(5));

            // With IsAdd set and a connected player, the daily update opens day 3, clears IsAdd
            // and lifts the step to 5.
            sign.IsAdd = true;
            new Player(role) { IsConnected = true };
            role.Themes.UpdateDaily();
            Assert.True(sign.CheckDailyReward(3));
            Assert.False(sign.IsAdd);
            Assert.True(sign.CheckStepReward(5));
        }

        [Fact]
        public void WishLocksAndPicksOfOtherWishRows()
        {
            Role role = Fixture.NewRole();
            // Activity of 99 allows one pick. Row 1 starts locked, while row 2 and unknown row 9
            // do not. Picks set bits by row number, so rows 1 and 3 remain after 2 is undone
            // (0b1010), yet GetSelectedCount reports 1.
            role.Daily.Active = 99;
            SpringOutingWish spring = Fixture.Add<SpringOutingWish>(role, 18);
            Assert.Equal(1, spring.GetSelectBonusCount());
            Assert.Equal(new[] { true, false, false }, new[] { 1, 2, 9 }.Select(spring.CheckBonusLock));
            spring.SetBonusSelect(1, true);
            spring.SetBonusSelect(3, true);
            spring.SetBonusSelect(2, true);
            spring.SetBonusSelect(2, false);
            Assert.Equal((false, 1), (spring.CheckBonusLock(1), spring.GetSelectedCount()));
            Assert.Equal(0b1010, spring.SelectBonus);

            // The wish of entry 19 keeps its own lock and picks, independent of entry 18.
            IceSnowWish halloween = Fixture.Add<IceSnowWish>(role, 19);
            Assert.True(halloween.CheckBonusLock(1));
            halloween.SetBonusSelect(3, true);
            Assert.Equal(1, halloween.GetSelectedCount());
        }

        [Fact]
        public void SurpriseRollsHitAtRate100AndNeverAt0()
        {
            Role role = Fixture.NewRole();
            SpringOutingSurprise spring = Fixture.Add<SpringOutingSurprise>(role, 21);
            // Entry 7 with 20 yields 100 of class 3001. Entry 8 with 2000 and entry 9 with 5 give
            // nothing. For the ice theme, entry 8 with 2000 and entry 7 with 0 are empty.
            BonusInfo bonus = spring.GetSurpriseBonus(7, 20).Export().Single();
            Assert.Equal((3001, 100), (bonus.ClassId, bonus.Amount));
            Assert.True(spring.GetSurpriseBonus(8, 2000).IsEmpty);
            Assert.True(spring.GetSurpriseBonus(9, 5).IsEmpty);
            IceSnowSurprise ice = Fixture.Add<IceSnowSurprise>(role, 20);
            Assert.True(ice.GetSurpriseBonus(8, 2000).IsEmpty);
            Assert.True(ice.GetSurpriseBonus(7, 0).IsEmpty);
        }

        [Fact]
        public void PresentDrawStopsWhenExpiredOrAllDrawn()
        {
            Role role = Fixture.NewRole();
            // Three 4001 items still allow a draw with two bonuses claimed. Once all three are
            // claimed the check reports Theme_AllBonused, and a theme that ended a day ago reports
            // Activity_Expired.
            role.AddItem(4001, 3, "test", 0);
            ThemePresent present = Fixture.Add<ThemePresent>(role, 23);
            present.SetDrawBonus(2, 77);
            present.SetBonused(1);
            present.SetBonused(3);
            Assert.Equal(2, present.GetDrawCount());
            Assert.Null(present.CheckPresentDraw());
            present.SetBonused(2);
            Assert.Equal("Theme_AllBonused", present.CheckPresentDraw());
            Assert.Equal("Activity_Expired", Fixture.Add<ThemePresent>(Fixture.NewRole(), 23, -2 * Day, -Day).CheckPresentDraw());
        }

        [Fact]
        public void HeroPlayDropCapChapterDelayAndHolyLevel()
        {
            Role role = Fixture.NewRole();
            // Started two days ago. An empty team or unit 603 alone gives 0, and 603, 601 and 602
            // together give 100. Chapters 2, 3 and 9 are open. Holy level is 2 at ProgValue 0 and
            // -1 at 3.
            ThemeHeroPlay play = Fixture.Add<ThemeHeroPlay>(role, 24, -2 * Day);
            Assert.Equal(0, play.GetDropItemProp());
            TeamEns team = role.Teams.Create((int) TeamType.ThemeMonster);
            team.UnitUp(1, new UnitEns { IID = 1, UnitId = 603 });
            Assert.Equal(0, play.GetDropItemProp());
            team.UnitUp(2, new UnitEns { IID = 2, UnitId = 601 });
            team.UnitUp(3, new UnitEns { IID = 3, UnitId = 602 });
            Assert.Equal(100, play.GetDropItemProp());
            Assert.True(play.IsChapterUnlock(2) && play.IsChapterUnlock(3) && play.IsChapterUnlock(9));
            Assert.Equal(2, play.GetThemeHeroHolyItemLv());
            play.ProgValue = 3;
            Assert.Equal(-1, play.GetThemeHeroHolyItemLv());
        }

        [Fact]
        public void LuckyCodePowerRuleAndStepLevels()
        {
            Role role = Fixture.NewRole();
            // Power 599999 may join on server day 3 but not on day 4, where Job31 shows 600000
            // joining.
            role.MaxPower = 599999;
            role.Daily.ServerDay = 3;
            ThemeLuckyCode code = Fixture.Add<ThemeLuckyCode>(role, 25);
            Assert.True(code.CanJoin());
            role.Daily.ServerDay = 4;
            Assert.False(code.CanJoin());

            // Rift step 2 with progress 45 gives level 45. Pass shop progress values of 99, 100,
            // 599 and 600 give levels 0, 1, 2 and 2.
            Assert.Equal(45, new Rift { Step = 2, ProgValue = 45 }.GetRiftStepLevel());
            Assert.Equal(new[] { 0, 1, 2, 2 }, new[] { 99, 100, 599, 600 }.Select(p => new ThemeLimitedPassShop { ProgValue = p }.GetThemeLevel()));
        }
    }
}
