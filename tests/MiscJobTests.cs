/*
 * Exercises a set of theme classes one at a time. Each test makes a new role through the static
 * Fixture, attaches a theme by type and entry number, drives it through setters, OnStart or daily
 * updates, and asserts the values and error keys it returns. The constructor reloads the "Misc"
 * data, and xUnit builds a new instance for every test, so each test begins from that loaded
 * state. Time is moved by shifting StartupTime or by the offset passed to Fixture.Add. The later
 * steps of a test rely on the state left by its earlier ones.
 */
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Themes.Tests
{
    public class MiscJobTests
    {
        /// <summary>
        /// Runs before every test method, because xUnit creates one instance of the class per test.
        /// </summary>
        public MiscJobTests()
        {
            Fixture.Load("Misc");
        }

        [Fact]
        public void Job20_WelcomeBackWindowAndSignMail()
        {
            // Level 60 and ten days offline meet the return rule, so starting the sign opens the
            // window today. Day 1 is claimable, and day 2 reports Data_Error until a day has
            // passed.
            Role role = Fixture.NewRole(60);
            role.Figure.LastOfflineTime = Fixture.Now - 10 * DateMgr.DayTime;
            ThemeWelcomeBackSign sign = Fixture.Add<ThemeWelcomeBackSign>(role, 1);
            // The welcome-back theme is started before the sign. IsInThemeWelcomeBack is true here
            // with it present, while the rule tests add only a daily theme and get false.
            Fixture.Add<ThemeWelcomeBack>(role, 2).OnStart();
            sign.OnStart();
            Assert.True(new Player(role).IsInThemeWelcomeBack());
            Assert.Null(sign.CheckSignReward(1));
            Assert.Equal("Data_Error", sign.CheckSignReward(2));

            // Moving StartupTime back one day and running the daily hook makes day 2 reachable,
            // with the same effect as a real day passing.
            sign.StartupTime -= DateMgr.DayTime;
            sign.OnDailyUpdateWelcomeBack();
            Assert.Null(sign.CheckSignReward(2));

            // With ten days elapsed in total the window is over. The daily hook sends the
            // unclaimed signs as exactly one mail, and day 1 then reports NoWelcomeBack.
            sign.StartupTime -= 9 * DateMgr.DayTime;
            sign.OnDailyUpdateWelcomeBack();
            Mail mail = MailComponentSystem.GetMails(role.Guid).Single();
            Assert.Equal("回归活动", mail.LogFrom);
            Assert.Equal((1001, 30), mail.Attach.Select(b => (b.ClassId, b.Amount)).Single());
            Assert.Equal("NoWelcomeBack", sign.CheckSignReward(1));
        }

        [Fact]
        public void Job21_CustomAndBoostGifts()
        {
            Role role = Fixture.NewRole(30);
            // Picks arrive as a flat list of slot/pool pairs, so {1, 11, 2, 12} puts pool 11 in
            // slot 1 and pool 12 in slot 2. CheckFillCustom turns true only once both slots are
            // set.
            ThemeCustomGift gift = Fixture.Add<ThemeCustomGift>(role, 4);
            Assert.Null(gift.CheckSetCustom(1, new[] { 1, 11, 2, 12 }, new Player(role)));
            gift.SetCustom(1, 1, 11);
            Assert.False(gift.CheckFillCustom(1));
            gift.SetCustom(1, 2, 12);
            Assert.True(gift.CheckFillCustom(1));
            Assert.Equal(12, gift.GetCustomPool(1, 2).Id);
            Assert.Equal(50, gift.GetCustomBonus(1, 1).Amount);

            // The boost bonus follows SelectUnit. The computed list starts with class 7501, while
            // the config's first bonus holds class 1, so the result is not the stored config list.
            ThemeHeroBoostGift boost = Fixture.Add<ThemeHeroBoostGift>(role, 5);
            boost.SelectUnit = 501;
            Assert.Equal(new[] { (7501, 3), (1001, 10) }, boost.GetHeroBoostBonus(1).Select(b => (b.ClassId, b.Amount)));
            Assert.Equal(1, boost.GetConfig(1).Bonus[0].ClassId);
        }

        [Fact]
        public void Job22_HeroDrawAndWishDrawCounters()
        {
            Role role = Fixture.NewRole();
            ThemeHeroDraw draw = Fixture.Add<ThemeHeroDraw>(role, 6);
            // Days is set to yesterday, with 5 of that day's draws used and the free draw taken.
            // The daily update banks 15, zeroes DailyDrawTimes and resets FreeDraw to false.
            draw.Days = DateMgr.Game.GetLocalDay() - 1;
            draw.DailyDrawTimes = 5;
            draw.FreeDraw = true;
            role.Themes.UpdateDaily();
            Assert.Equal((15, 0, false), (draw.LeftDrawTimes, draw.DailyDrawTimes, draw.FreeDraw));
            draw.DailyDrawTimes = 8;
            // 27 fits 15 banked plus the 20 VIP bonus asserted next, minus the 8 draws made today.
            Assert.Equal(27, draw.GetLeftDrawTimes());
            Assert.Equal(20, draw.GetVipBonusDrawTimes());
            draw.SetLastGuarantee(true);
            Assert.True(draw.GetLastGuarantee());

            // Draw counters and first-item guards are kept per key: setting key 2 leaves key 1 at
            // 0 and false.
            ThemeWishDraw wish = Fixture.Add<ThemeWishDraw>(role, 8);
            wish.SetDrawTimes(2, 7);
            wish.SetFirstItemGuard(2);
            Assert.Equal((7, 0), (wish.GetDrawTimes(2), wish.GetDrawTimes(1)));
            Assert.Equal((true, false), (wish.CheckFirstItemGuard(2), wish.CheckFirstItemGuard(1)));
        }

        [Fact]
        public void Job23_MiniGameLimitsAndLevelRewards()
        {
            Role role = Fixture.NewRole();
            YummySynthesis yummy = Fixture.Add<YummySynthesis>(role, 30);
            // BuyTimes 2 gives 5 plays, and joining closes 10800 seconds (three hours) before
            // EndTime. Level 2 can be claimed once MaxScore2 is set, and SetBonused then blocks
            // it.
            yummy.BuyTimes = 2;
            yummy.MaxScore2 = 20;
            Assert.Equal(5, yummy.GetMaxTimes());
            Assert.Equal(yummy.EndTime - 10800, yummy.GetJoinLimitTime());
            Assert.True(yummy.CheckCanBonus(2));
            yummy.SetBonused(2);
            Assert.False(yummy.CheckCanBonus(2));

            // With one purchase each, six games allow 4 plays, MidAutumnStack allows 2 and
            // BossRelayBattle allows 6.
            Assert.Equal(new[] { 4, 4, 4, 4, 4, 4, 2, 6 }, new[]
            {
                new BubbleDragon { BuyTimes = 1 }.GetMaxTimes(), new ThemeJumpMapGame { BuyTimes = 1 }.GetMaxTimes(),
                new ThemeMergeBigWatermelon { BuyTimes = 1 }.GetMaxTimes(), new DodgeBall { BuyTimes = 1 }.GetMaxTimes(),
                new PaperKite { BuyTimes = 1 }.GetMaxTimes(), new YummyFlappy { BuyTimes = 1 }.GetMaxTimes(),
                new MidAutumnStack { BuyTimes = 1 }.GetMaxTimes(), new BossRelayBattle { BuyTimes = 1 }.GetMaxTimes()
            });
            // Bare instances give -10800, which matches EndTime - 10800 with EndTime left at its
            // default.
            Assert.All(new[]
            {
                new BubbleDragon().GetJoinLimitTime(), new ThemeJumpMapGame().GetJoinLimitTime(), new ThemeMergeBigWatermelon().GetJoinLimitTime(),
                new DodgeBall().GetJoinLimitTime(), new PaperKite().GetJoinLimitTime(), new YummyFlappy().GetJoinLimitTime()
            }, t => Assert.Equal(-10800, t));
        }

        [Fact]
        public void Job24_TohnoTower()
        {
            Role role = Fixture.NewRole();
            // The theme started two days back, which unlocks tower level 2. The flag value 0b111
            // is read back unchanged.
            ThemeTohnoTower tower = Fixture.Add<ThemeTohnoTower>(role, 10, -2 * DateMgr.DayTime);
            Assert.True(tower.CheckTohnoTowerUnlock(2));
            tower.SetTohnoTowerFlagValue(2, 0b111);
            Assert.Equal(0b111, tower.GetTohnoTowerFlagValue(2));
            // Ten diamonds with one sweep already counted in ProgValue pass the sweep check. The
            // daily update returns ProgValue to 0.
            role.AddItem(Role.DiamondClassId, 10, "test", 0);
            tower.ProgValue = 1;
            Assert.Null(tower.CheckTohnoTowerSweep(2));
            role.Themes.UpdateDaily();
            Assert.Equal(0, tower.ProgValue);
        }

        [Fact]
        public void Job25_BossStages()
        {
            Role role = Fixture.NewRole();
            ThemeBoss boss = Fixture.Add<ThemeBoss>(role, 11, -2 * DateMgr.DayTime);
            // Started two days ago, the boss counts day 3 now and day 1 at StartTime. With two
            // purchases the boss allows 5 battles, and ResetStage clears damage, step, purchases
            // and task flags together.
            Assert.Equal(3, boss.GetPassDay());
            Assert.Equal(1, boss.GetPassDay(boss.StartTime));
            boss.BattleBuy = 2;
            boss.BossDamage = 500;
            boss.BossStep = 3;
            boss.SetTaskBonused(4);
            Assert.Equal(5, boss.GetMaxTimes());
            boss.ResetStage();
            Assert.Equal((0L, 0, 0, false), (boss.BossDamage, boss.BossStep, boss.BattleBuy, boss.IsTaskBonused(4)));

            AnniversaryGame game = Fixture.Add<AnniversaryGame>(role, 12);
            game.Camp = 2;
            game.SetBonused(2);
            game.SetBonused(3);
            // ResetRound clears Camp and the bonus flag of entry 2, but it keeps the flag of entry
            // 3.
            game.ResetRound();
            Assert.Equal((0, false, true), (game.Camp, game.IsBonused(2), game.IsBonused(3)));
            Assert.Equal(2, game.GetMaxTimes());
            // 10000 gives 100, 9999 gives 99 and -4 gives 0, which matches integer division by 100
            // with a floor of 0.
            Assert.Equal(new[] { 100, 99, 0 }, new[] { 10000L, 9999L, -4L }.Select(ThemeExtension.GetAnniversaryGameScore));
            // Arguments 12 and 2 give rank sub type 122.
            Assert.Equal(122, ThemeExtension.GetAnniversaryGameRankSubType(12, 2));
            Assert.Equal((92, 6), Fixture.Add<BossRiseBattle>(role, 13).GetBossRiseBattleData(2));
        }

        [Fact]
        public void Job26_SignIns()
        {
            Role role = Fixture.NewRole();
            new Player(role) { IsConnected = true };
            ThemeNewSpringSign sign = Fixture.Add<ThemeNewSpringSign>(role, 14, -2 * DateMgr.DayTime);
            // Opened two days back, the sign holds 3 retroactive days. Day 2 checks true and day 1
            // false, and after one claim the step reward of 2 is met but 3 is not.
            sign.OnStart();
            Assert.Equal(3, sign.Retroactive);
            Assert.True(sign.CheckDailyReward(2));
            Assert.False(sign.CheckDailyReward(1));
            sign.SetBonused(1);
            Assert.True(sign.CheckStepReward(2));
            Assert.False(sign.CheckStepReward(3));

            ThemeKuroshio kuroshio = Fixture.Add<ThemeKuroshio>(role, 15);
            ThemeKuroshioJoy joy = Fixture.Add<ThemeKuroshioJoy>(role, 16);
            // The daily flags are kept per day index and separately for each of the two themes.
            kuroshio.SetKuroshioDailyValue(3);
            joy.SetKuroshioJoyDailyValue(4);
            Assert.Equal((true, false), (kuroshio.GetKuroshioDailyValue(3), kuroshio.GetKuroshioDailyValue(4)));
            Assert.Equal((true, false), (joy.GetKuroshioJoyDailyValue(4), joy.GetKuroshioJoyDailyValue(3)));
        }

        [Fact]
        public void Job27_WishPicks()
        {
            Role role = Fixture.NewRole();
            // Daily activity of 100 allows two picks. Row 1 starts locked and is unlocked after
            // picking, GetSelectedCount reports 1 for rows 1 and 2, and the daily update clears
            // the picks.
            role.Daily.Active = 100;
            IceSnowWish wish = Fixture.Add<IceSnowWish>(role, 17);
            Assert.Equal(2, wish.GetSelectBonusCount());
            Assert.True(wish.CheckBonusLock(1));
            wish.SetBonusSelect(1, true);
            wish.SetBonusSelect(2, true);
            Assert.False(wish.CheckBonusLock(1));
            Assert.Equal((true, false), (wish.CheckBonusSelect(2), wish.CheckBonusSelect(3)));
            Assert.Equal(1, wish.GetSelectedCount());
            role.Themes.UpdateDaily();
            Assert.False(wish.CheckBonusSelect(2));
        }

        [Fact]
        public void Job28_SurpriseAndHouseTasks()
        {
            Role role = Fixture.NewRole();
            // Entry 7 with argument 3 exports one bonus: 15 of class 3001.
            BonusInfo bonus = Fixture.Add<IceSnowSurprise>(role, 20).GetSurpriseBonus(7, 3).Export().Single();
            Assert.Equal((3001, 15), (bonus.ClassId, bonus.Amount));

            IceSnowHouse house = Fixture.Add<IceSnowHouse>(role, 22);
            house.OnStart();
            // OnStart fills three diamond slots with distinct tasks from 1 to 4. Since 1+2+3+4 is
            // 10, 10 minus their sum is the task left out: slots 1, 2 and 4 leave 3, which
            // GetRandomTask returns together with 2.
            int[] slots = new[] { 1, 2, 3 }.Select(i => IceSnowHouse.DiamondTaskFlag.Get(house, i)).ToArray();
            Assert.Equal(3, slots.Intersect(new[] { 1, 2, 3, 4 }).Count());
            Assert.Equal((2, 10 - slots.Sum()), house.GetRandomTask(slots[1]));
            Theme.TaskProgValue.Set(house, slots[1], 5);
            house.ClearDiamondTasskProg(slots[1]);
            Assert.Equal(0, Theme.TaskProgValue.Get(house, slots[1]));
        }

        [Fact]
        public void Job29_PresentDraw()
        {
            Role role = Fixture.NewRole();
            ThemePresent present = Fixture.Add<ThemePresent>(role, 23);
            // With one 4001 item, drawing is refused until a bonus is chosen. After one draw has
            // been claimed, it reports Theme_TrainPoint_NotEnough.
            role.AddItem(4001, 1, "test", 0);
            Assert.Equal("Theme_Bonus_NoSelected", present.CheckPresentDraw());
            present.SetDrawBonus(2, 77);
            Assert.Equal(77, present.GetDrawBonus(2));
            Assert.Null(present.CheckPresentDraw());
            present.SetBonused(1);
            Assert.Equal(1, present.GetDrawCount());
            Assert.Equal("Theme_TrainPoint_NotEnough", present.CheckPresentDraw());
        }

        [Fact]
        public void Job30_HeroPlay()
        {
            Role role = Fixture.NewRole();
            ThemeHeroPlay play = Fixture.Add<ThemeHeroPlay>(role, 24);
            // Started now, chapter 1 is open and chapter 2 is locked. Unit 601 alone in the
            // ThemeMonster team gives drop prop 30, and ProgValue 1 gives holy level 4.
            Assert.True(play.IsChapterUnlock(1));
            Assert.False(play.IsChapterUnlock(2));
            role.Teams.Create((int) TeamType.ThemeMonster).UnitUp(1, new UnitEns { IID = 1, UnitId = 601 });
            Assert.Equal(30, play.GetDropItemProp());
            play.ProgValue = 1;
            Assert.Equal(4, play.GetThemeHeroHolyItemLv());
        }

        [Fact]
        public void Job31_SmallEventRules()
        {
            Role role = Fixture.NewRole();
            // On server day 4, a power of 600000 may join. OnStart sets ProgValue to 100. The
            // daily update leaves it at 40, the Profile.LastActive value, and clears task 2's
            // claim and progress.
            role.Daily.ServerDay = 4;
            role.MaxPower = 600000;
            role.Profile.LastActive = 40;
            ThemeLuckyCode code = Fixture.Add<ThemeLuckyCode>(role, 25);
            code.OnStart();
            Assert.Equal(100, code.ProgValue);
            Assert.True(code.CanJoin());
            code.SetTaskBonused(2);
            Theme.TaskProgValue.Set(code, 2, 1234);
            role.Themes.UpdateDaily();
            Assert.Equal((40, false, 0), (code.ProgValue, code.IsTaskBonused(2), Theme.TaskProgValue.Get(code, 2)));

            Rift rift = Fixture.Add<Rift>(role, 26);
            // Rift step 1 with progress 5 gives level 20, and pass shop progress 150 gives level
            // 1.
            rift.Step = 1;
            rift.ProgValue = 5;
            Assert.Equal(20, rift.GetRiftStepLevel());
            ThemeLimitedPassShop shop = Fixture.Add<ThemeLimitedPassShop>(role, 27);
            shop.ProgValue = 150;
            Assert.Equal(1, shop.GetThemeLevel());
            Assert.True(Fixture.Add<ThemeChainGift>(role, 28).IsGroupMutex());
        }
    }
}
