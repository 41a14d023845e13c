/*
 * Checks the event rules that theme types share, against the loaded tables: claim flags, progress
 * counters, config lookup by loop, claim states, the daily task reset, shop limits, the open
 * window and stop handling. Each test builds a fresh role through Fixture.Add with event id 2, or
 * 1 for the stop case, and works only through the event's own methods.
 */
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Themes.Tests
{
    public partial class EventsTests
    {
        [Fact]
        public void ClaimFlagsCountOneToMaxAndClearAll()
        {
            ThemeShop theme = Fixture.Add<ThemeShop>(Fixture.NewRole(), 2);
            theme.SetBonused(1);
            theme.SetBonused(2);
            theme.SetBonused(9);
            theme.SetBonused(0);
            // Flags 0 and 9 lie outside the default range, so only 1 and 2 count; passing 9 as the
            // max lets flag 9 count as well, giving 3.
            Assert.Equal(2, theme.TotalBonused());
            Assert.Equal(3, theme.TotalBonused(9));
            Assert.False(theme.IsAllBonused());
            // FirstUnBonus returns 3 while 1 and 2 are set and -1 once 3 is set, so the default
            // max is 3; a max of 5 moves the first gap to 4.
            Assert.Equal(3, theme.FirstUnBonus());
            theme.SetBonused(3);
            Assert.True(theme.IsAllBonused());
            Assert.Equal(-1, theme.FirstUnBonus());
            Assert.Equal(4, theme.FirstUnBonus(5));

            // ClearBonused drops every flag, the out-of-range 9 included, so the search starts
            // again at 1.
            theme.ClearBonused();
            Assert.False(theme.IsBonused(9));
            Assert.Equal(1, theme.FirstUnBonus());
        }

        [Fact]
        public void ProgressNoZeroIsMainValueWithFloor()
        {
            ThemeShop theme = Fixture.Add<ThemeShop>(Fixture.NewRole(), 2);
            theme.AddProgress(0, 5);
            theme.AddProgress(2, 3);
            // Number 0 is the main ProgValue rather than a quantity slot, so GetQuantity(0) stays
            // 0.
            Assert.Equal((5, 0, 3), (theme.ProgValue, theme.GetQuantity(0), theme.GetQuantity(2)));
            // Subtracting 9 from 5 stops at 0, and SubProgress without an amount takes one, so 3
            // becomes 2.
            theme.SubProgress(0, 9);
            theme.SubProgress(2);
            Assert.Equal((0, 2), (theme.ProgValue, theme.GetQuantity(2)));
        }

        [Fact]
        public void ConfigsComeFromTheLoopGroup()
        {
            ThemeShop theme = Fixture.Add<ThemeShop>(Fixture.NewRole(), 2);
            Assert.Equal(new[] { 0, 1, 2, 3 }, theme.GetConfigs().Keys);
            theme.Loops = 4;
            // Loops 4 gives loop type 1, whose group holds only number 1 with Cond 100; Loops 2
            // selects a group with five numbers and condition 200 for number 1.
            Assert.Equal(1, theme.GetLoopsType());
            Assert.Equal(100, theme.GetConfig(1).Cond);
            Assert.Null(theme.GetConfig(2));
            Assert.Equal(1, theme.GetMaxNo());
            theme.Loops = 2;
            Assert.Equal((200, 5), (theme.GetCondition(1), theme.GetMaxNo()));
            Assert.Equal(3, theme.GetCategory().GetMaxNo(0));

            // Favour passes pick their group by ProgValue2.
            ThemeFavorPass pass = Fixture.Add<ThemeFavorPass>(Fixture.NewRole(), 2);
            pass.Loops = 1;
            pass.ProgValue2 = 2;
            // Here ProgValue2 of 2 chooses the group, which sets condition 500 for number 5.
            Assert.Equal(500, pass.GetCondition(5));
        }

        [Fact]
        public void BonusStates()
        {
            ThemeShop theme = Fixture.Add<ThemeShop>(Fixture.NewRole(), 2);
            theme.ProgValue = 10;
            // With ProgValue 10 the test expects state 0 for unclaimed number 1, 2 for number 2
            // and for the out-of-range 9, and 1 once number 1 is claimed.
            Assert.Equal(0, theme.GetBonusState(1));
            Assert.Equal(2, theme.GetBonusState(2));
            Assert.Equal(2, theme.GetBonusState(9));
            theme.SetBonused(1);
            Assert.Equal(1, theme.GetBonusState(1));

            theme.AddTaskProgress(1, 8, Pool(500));
            // Task 1 reports 4 by default but 0 when the second argument is false; task 2, never
            // progressed, reports 2.
            Assert.Equal((4, 0, 2), (theme.GetTaskBonusState(1), theme.GetTaskBonusState(1, false), theme.GetTaskBonusState(2)));
            theme.SetTaskBonused(1);
            Assert.Equal(1, theme.GetTaskBonusState(1));
        }

        [Fact]
        public void TaskProgressPlacesAndDailyReset()
        {
            ThemeTask theme = Fixture.Add<ThemeTask>(Fixture.NewRole(), 2);
            theme.AddTaskProgress(1, 8, Pool(500));
            theme.AddTaskProgress(2, 12, Pool(501));
            theme.AddTaskProgress(2, 8, Pool(501));
            theme.AddTaskProgress(3, 5, Pool(500));
            // Task 2's progress goes to the Kills counter, 12 plus 8 is 20, and its TaskProgValue
            // stays 0.
            Assert.Equal((8, 0), (Theme.TaskProgValue.Get(theme, 1), Theme.TaskProgValue.Get(theme, 2)));
            Assert.Equal(20, theme.GetInt("Kills"));
            foreach (int id in new[] { 1, 2, 3 })
            {
                theme.SetTaskBonused(id);
            }

            // The daily reset clears progress and claims of tasks 1 and 2; task 3 keeps its 5 and
            // its claim.
            theme.ResetDailyTask();
            Assert.Equal(new[] { 0, 0, 5 }, new[] { 1, 2, 3 }.Select(theme.GetTaskProg));
            Assert.Equal(new[] { false, false, true }, new[] { 1, 2, 3 }.Select(theme.IsTaskBonused));
        }

        [Fact]
        public void ShopNoLimitAndSaleOnce()
        {
            ThemeShop shop = Fixture.Add<ThemeShop>(Fixture.NewRole(), 2);
            // Number 3 has no limit, so 1000 purchases still don't sell it out.
            shop.AddProgress(3, 1000);
            Assert.False(shop.IsSellout(3));

            ThemeChainGift once = Fixture.Add<ThemeChainGift>(Fixture.NewRole(), 2);
            once.AddProgress(1, 99);
            // A chain gift sells each number once: buying 99 leaves number 1 open until its claim
            // flag is set.
            Assert.True(once.IsSellOnce());
            Assert.False(once.IsSellout(1));
            once.SetBonused(1);
            Assert.True(once.IsSellout(1));

            // Mixed shops limit by Cond2 and count as joined once they hold a count.
            ThemeMixed mixed = Fixture.Add<ThemeMixed>(Fixture.NewRole(), 2);
            Assert.Equal(3, mixed.GetShopLimit(2));
            Assert.True(mixed.DidNotJoin());
            // Holding a count of number 2 ends DidNotJoin.
            mixed.AddProgress(2);
            Assert.False(mixed.DidNotJoin());
        }

        [Fact]
        public void ExpiryBounds()
        {
            ThemeShop theme = Fixture.Add<ThemeShop>(Fixture.NewRole(), 2);
            theme.StartTime = 0;
            // An EndTime of 0 means no end, so the event isn't expired.
            theme.EndTime = 0;
            Assert.False(theme.IsExpired());
            theme.EndTime = Fixture.Now;
            Assert.True(theme.IsExpired());
            Assert.False(theme.IsOpening());
            theme.EndTime += 100;
            // A start later than now also counts as expired, even with the end still ahead.
            theme.StartTime = theme.EndTime;
            Assert.True(theme.IsExpired());
            theme.StartTime = Fixture.Now;
            Assert.False(theme.IsExpired());
        }

        [Fact]
        public void StopMailsNothingWhenNothingLeft()
        {
            Role role = Fixture.NewRole();
            role.AddItem(9, 1, "t", 0);
            // With nothing left to hand out, OnStop sends no mail and leaves item 9 in the bag.
            Fixture.Add<ThemeMain>(role, 1).OnStop();
            Assert.Empty(MailComponentSystem.GetMails(role.Guid));
            Assert.Equal(1, role.GetItemNum(9));
        }
    }
}
