/*
 * xUnit tests that load the "Events" configuration, build a fresh role per case through Fixture,
 * attach events with Fixture.Add and check what the event logic returns or changes. They cover
 * start, removal, step and daily processing, progress routing, claims of entries and tasks, shop
 * limits, and open and step times. Assertions mix stored state such as ProgValue, flags and
 * counters with side effects in other components, such as mails and gift-pack dates. A test can
 * therefore fail from a change outside the event types.
 */
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Themes.Tests
{
    public partial class EventsTests
    {
        /// <summary>
        /// Length of a day in the unit of StartTime. Times below are built as multiples of it, with
        /// 3600 used as one hour.
        /// </summary>
        private const int Day = DateMgr.DayTime;

        /// <summary>
        /// xUnit builds a new instance per test, so the configuration is loaded again before every
        /// Fact.
        /// </summary>
        public EventsTests()
        {
            Fixture.Load("Events");
        }

        private static ThemeTaskPoolConfig Pool(int id)
        {
            return ThemeTaskPoolConfigCategory.Instance.Get(id);
        }

        [Fact]
        public void StartSetsSignDayAndCatchesUpAppointmentTasks()
        {
            Role role = Fixture.NewRole();
            ThemeSign sign = Fixture.Add<ThemeSign>(role, 2);
            sign.OnStart();
            // A sign's ProgValue is set to its start day counted in whole days, StartTime / Day.
            Assert.Equal(sign.StartTime / Day, sign.ProgValue);

            // Two whole days passed: AddProg[2] = 10, capped by each task's Cond; No 0 gets none.
            SpringAppointment date = Fixture.Add<SpringAppointment>(role, 3, -2 * Day - 60);
            date.OnStart();
            Assert.Equal(8, date.GetTaskProg(1));
            Assert.Equal(10, date.GetTaskProg(2));
            Assert.Equal(0, date.GetTaskProg(3));
        }

        [Fact]
        public void RemoveMailsLeftoverItemsAndDropsThem()
        {
            Role role = Fixture.NewRole();
            role.AddItem(5001, 3, "t", 0);
            role.AddItem(5002, 2, "t", 0);
            // RemoveTheme on the role is the call under test. The checks after it cover the mail,
            // the emptied items and the role's lookup of event 1.
            role.RemoveTheme(Fixture.Add<ThemeMain>(role, 1));

            Mail mail = Assert.Single(MailComponentSystem.GetMails(role.Guid));
            Assert.Equal("Fest over", mail.Title);
            // Order is part of the check: the attachments must come as listed, not only as a set.
            Assert.Equal(new[] { (1002, 60), (1001, 2) }, mail.Attach.Select(b => (b.ClassId, b.Amount)));
            Assert.Equal(0, role.GetItemNum(5001) + role.GetItemNum(5002));
            Assert.Null(role.GetTheme(1));
        }

        [Fact]
        public void StepResetsDailyCharge()
        {
            Role role = Fixture.NewRole();
            ThemeDailyCharged theme = Fixture.Add<ThemeDailyCharged>(role, 2);
            theme.ProgValue = 15;
            theme.SetBonused(1);
            theme.SetStep(1);
            // After SetStep(1) and OnStep, the step is kept while ProgValue and the claim of entry
            // 1 are reset.
            theme.OnStep();
            Assert.Equal(1, theme.Step);
            Assert.Equal(0, theme.ProgValue);
            Assert.False(theme.IsBonused(1));
        }

        [Fact]
        public void DailyResetsEntriesAndMailsWeekCardDays()
        {
            Role role = Fixture.NewRole();
            ThemeShop shop = Fixture.Add<ThemeShop>(role, 2);
            ThemeMain main = Fixture.Add<ThemeMain>(role, 1);
            shop.ProgFragValue.Set(shop, 0, 4);
            shop.AddProgress(1, 5);
            shop.AddProgress(2, 6);
            int today = DateMgr.Game.GetDayStartTime();
            role.Charge.WeekCardDeadLines[1] = today + 3 * Day;
            // Card 2 was balanced two days back, so the days after it up to today are mailed, and
            // its balance moves to today.
            role.Charge.WeekCardBalances[2] = today - 2 * Day;

            role.Themes.UpdateDaily();
            // The second UpdateDaily on the same day must add nothing: the mails below stay at
            // two.
            role.Themes.UpdateDaily();

            var date = SingleComponent<GiftPackComponent>.Instance.GetActiveDate(role.Guid, 1);
            Assert.Equal((main.StartTime, main.EndTime, 3), date);
            // Reset 1 entries clear, Reset 0 stays, the global No 0 is never cleared.
            Assert.Equal(new[] { 4, 0, 6 }, new[] { 0, 1, 2 }.Select(shop.GetQuantity));
            // Days 3 and 4 of the 7-day card, each dated to its day, mailed once.
            var mails = MailComponentSystem.GetMails(role.Guid);
            Assert.Equal(new[] { "Card day 3", "Card day 4" }, mails.Select(m => m.Content));
            Assert.Equal(new long[] { today - Day, today }, mails.Select(m => m.SendTime));
            Assert.All(mails, m => Assert.Equal((1001, 50), (m.Attach[0].ClassId, m.Attach[0].Amount)));
            Assert.Equal(today, role.Charge.GetWeekCardBalance(2));
        }

        [Fact]
        public void ThemeProgGoesToTasksOfTheArg()
        {
            Role role = Fixture.NewRole();
            ThemeTask theme = Fixture.Add<ThemeTask>(role, 2);
            role.AddThemeProg(2, 3);
            role.AddThemeProg(2, 4, 7);
            Assert.Equal(new[] { 3, 3, 4, 3 }, new[] { 1, 2, 3, 5 }.Select(theme.GetTaskProg));
            // Progress also lands in a named counter read with GetInt.
            Assert.Equal(3, theme.GetInt("Kills"));

            theme.AddProgressValue(6);
            Assert.Equal(6, theme.GetProgress(1));
        }

        [Fact]
        public void ClaimEntries()
        {
            Role role = Fixture.NewRole();
            ThemeShop theme = Fixture.Add<ThemeShop>(role, 2);
            theme.ProgValue = 20;
            // Entry 2 is open because ProgValue 20 meets its condition of 20, which GetCondition
            // confirms below.
            Assert.True(theme.HasBonus(2));
            theme.SetBonused(2);
            Assert.True(theme.IsBonused(2));
            Assert.False(theme.HasBonus(2));
            // With only entry 2 claimed, the first unclaimed entry is 1 and the claim count is 1.
            Assert.Equal(1, theme.FirstUnBonus());
            Assert.Equal(1, theme.TotalBonused());

            // HasVipBonus turns true only once IsVip is set, and the plain claim of entry 2 does
            // not affect it.
            Assert.False(theme.HasVipBonus(2));
            theme.IsVip = true;
            Assert.True(theme.HasVipBonus(2));
            theme.SetVipBonused(2);
            Assert.True(theme.IsVipBonused(2));
            Assert.Equal(1, theme.FirstUnBonusVip());
            theme.SetFreeBonused(1);
            Assert.True(theme.IsFreeBonused(1));
            // Free, VIP and plain claims are tracked apart: claiming free entry 1 moves the free
            // cursor to 2 while the VIP cursor stays at 1.
            Assert.Equal(2, theme.FirstUnBonusFree());

            Assert.Equal(new[] { 1001, 1003 }, theme.GetBonusInfos(2).Select(b => b.ClassId));
            Assert.Equal((20, 3), (theme.GetCondition(2), theme.GetCondition2(2)));
            Assert.Equal((1, 3, 3), (theme.GetFirstConfig().No, theme.GetLastConfig().No, theme.GetMaxNo()));

            // Only the paid entry No 1 is granted, and counted once.
            Assert.True(theme.CanUpgrade());
            Assert.Equal((1001, 10), theme.GetUpgradeBonus().Select(b => (b.ClassId, b.Amount)).Single());
            Assert.Equal(1, theme.GetQuantity(1));
        }

        [Fact]
        public void ClaimTasks()
        {
            Role role = Fixture.NewRole();
            ThemeTask theme = Fixture.Add<ThemeTask>(role, 2);
            // Progress 8 from pool 500 finishes task 1 but not task 2.
            theme.AddTaskProgress(1, 8, Pool(500));
            Assert.True(theme.IsTaskFinish(1));
            Assert.False(theme.IsTaskFinish(2));
            Assert.True(theme.HasTaskBonus(1));
            theme.SetTaskBonused(1);
            theme.SetTaskVipBonused(1);
            Assert.True(theme.IsTaskBonused(1) && theme.IsTaskVipBonused(1));
            Assert.False(theme.HasTaskBonus(1));
            theme.SetTaskBonused(3);
            theme.SetTaskBonused(4);
            // With tasks 1, 3 and 4 claimed, the first gap is 2 and three claims are counted.
            Assert.Equal((2, 3), (theme.FirstUnBonusTask(), theme.TotalTaskBonused()));
            Assert.False(theme.IsTaskAllBonused());
            theme.SetTaskBonused(2);
            theme.SetTaskBonused(5);
            // Once all five are claimed, the first-unclaimed search gives -1 rather than an index
            // past the end.
            Assert.Equal((-1, true), (theme.FirstUnBonusTask(), theme.IsTaskAllBonused()));
            Assert.Equal(5, theme.GetTasks().Count);
            Assert.Equal(new[] { 1, 2 }, theme.GetGroupTasks()[1].Select(t => t.Id));
            theme.ClearTaskBonused();
            Assert.Equal(1, theme.FirstUnBonusTask());

            // Camp-war tasks count the role's season counters of this event only.
            ThemeCampTask camp = Fixture.Add<ThemeCampTask>(Fixture.NewRole(), 2);
            camp.Domain.CampWarInfo.AttackTimes = 2;
            Assert.False(camp.IsTaskFinish(4));
            // The counters count only once the season Version equals this event's StartTime.
            camp.Domain.CampWarInfo.Version = camp.StartTime;
            Assert.Equal(2, camp.GetTaskProg(4));
            Assert.True(camp.IsTaskFinish(4));
        }

        [Fact]
        public void ShopLimits()
        {
            Role role = Fixture.NewRole();
            ThemeShop shop = Fixture.Add<ThemeShop>(role, 2);
            Assert.Equal(10, shop.GetShopLimit(1));
            // The limit is 10: nine sold leaves stock, and the tenth sells out.
            shop.AddProgress(1, 9);
            Assert.False(shop.IsSellout(1));
            shop.AddProgress(1, 1);
            Assert.True(shop.IsSellout(1));

            // Owning a dress of the bundle sells it out too.
            Assert.False(shop.IsSelloutWithBonus(2));
            role.Profile.Dresses.Add("hat");
            Assert.True(shop.IsSelloutWithBonus(2));

            // DidNotJoin holds until an entry is claimed.
            Assert.True(shop.DidNotJoin());
            shop.SetBonused(3);
            Assert.False(shop.DidNotJoin());

            // Entry 2 needs shop level 3: the first unclaimed task.
            ThemeShopLevel level = Fixture.Add<ThemeShopLevel>(Fixture.NewRole(), 2);
            Assert.Equal("Activity_ShopLevel", level.CheckShopLimitExt(2));
            // Claiming tasks 1 and 2 lifts the shop-level error for entry 2, and claiming more
            // keeps it lifted.
            level.SetTaskBonused(1);
            level.SetTaskBonused(2);
            Assert.Null(level.CheckShopLimitExt(2));
            level.SetTaskBonused(3);
            level.SetTaskBonused(4);
            Assert.Null(level.CheckShopLimitExt(2));
        }

        [Fact]
        public void OpenAndStepTimes()
        {
            Role role = Fixture.NewRole();
            CarnivalDungeon theme = Fixture.Add<CarnivalDungeon>(role, 2, -Day - 3600);
            Assert.True(theme.IsOpening());
            Assert.False(theme.IsExpired());
            theme.SetStep(1);
            // At Step 1 the step time is StartTime plus one day and the next step time is
            // StartTime plus two days. GetResetTime equals the next step time.
            Assert.Equal(theme.StartTime + Day, theme.GetStepTime());
            Assert.Equal(theme.StartTime + 2 * Day, theme.GetNextStepTime());
            Assert.Equal(theme.GetNextStepTime(), theme.GetResetTime());
            Assert.True(theme.CheckGiftInBattleTime() && theme.CheckTowerCompetitionInTime());
            Assert.False(theme.CheckTowerCompetitionInNextTime());

            // One hour before the next step: in the last three hours.
            theme.StartTime = Fixture.Now - 2 * Day + 3600;
            Assert.False(theme.CheckGiftInBattleTime() || theme.CheckTowerCompetitionInTime());
            Assert.True(theme.CheckTowerCompetitionInNextTime());
            theme.SetStep(2);
            theme.StartTime -= Day;
            Assert.False(theme.CheckTowerCompetitionInNextTime());

            theme.Loops = 5;
            Assert.Equal(2, theme.GetLoopsType());
            Assert.Equal("Activity_NotFinish", theme.GetUnfinishError(1));
            Assert.Equal("Activity_Sellout", theme.GetRepeatChargeError());

            ThemeMain main = Fixture.Add<ThemeMain>(role, 1);
            // For ThemeMain the next step time is its end time.
            Assert.Equal(main.EndTime, main.GetNextStepTime());
            role.Level = 4;
            // Raising the role's level to 4 closes the dungeon, and event 9 on a new role is not
            // open.
            Assert.False(theme.IsOpening());
            Assert.False(Fixture.Add<ThemeShop>(Fixture.NewRole(), 9).IsOpening());
        }
    }
}
