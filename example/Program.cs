using System;
using System.IO;
using System.Linq;
using ETHotfix;
using ETModel;

namespace Example
{
    /// <summary>
    /// Does the game server's part: loads the tables, builds a role with three events and runs them through
    /// their start, progress, a claim, the daily update and the stop. Every value printed is the library's.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            ConfigLoader.Load(Path.Combine(AppContext.BaseDirectory, "Config"));

            Role role = new Role(1) { Level = 20 };
            int now = DateMgr.Game.Now;
            ThemeMain festival = new ThemeMain { ID = 1001, StartTime = now - DateMgr.DayTime, EndTime = now + 6 * DateMgr.DayTime };
            ThemeShop shop = new ThemeShop { ID = 1002, StartTime = now - DateMgr.DayTime, EndTime = now + 6 * DateMgr.DayTime };
            ThemeSign sign = new ThemeSign { ID = 1003, StartTime = now - 2 * DateMgr.DayTime, EndTime = now + 5 * DateMgr.DayTime };
            foreach (Theme theme in new Theme[] { festival, shop, sign })
            {
                role.Themes.Add(theme);
                theme.OnStart();
            }

            Console.WriteLine($"sign-in started on local day {sign.ProgValue}, open: {sign.IsOpening()}");

            // Progress: 6 points on the festival, then the claim of entry 1.
            festival.AddProgress(0, 6);
            Console.WriteLine($"festival progress {festival.GetProgress(0)}: entry 1 state {festival.GetBonusState(1)}, entry 2 state {festival.GetBonusState(2)}");
            SingleComponent<ThemeComponent>.Instance.DoBonus(role, festival.ID, 1);
            Console.WriteLine($"claimed entry 1: state {festival.GetBonusState(1)}, item 1001 x{role.GetItemNum(1001)}, first unclaimed {festival.FirstUnBonus()}");

            // Two buys in the shop use up entry 1's daily limit.
            shop.AddProgress(1, 2);
            Console.WriteLine($"shop entry 1 bought {shop.GetQuantity(1)} of {shop.GetShopLimit(1)}: sold out {shop.IsSellout(1)}");

            // A week card bought two days ago, and three festival items still held.
            int today = DateMgr.Game.GetDayStartTime();
            role.Charge.WeekCardBalances[1] = today - 2 * DateMgr.DayTime;
            role.Charge.WeekCardDeadLines[1] = today + 5 * DateMgr.DayTime;
            role.AddReward(501, 3, 0);

            role.Themes.UpdateDaily();
            Console.WriteLine($"after the daily update: shop entry 1 bought {shop.GetQuantity(1)}, sold out {shop.IsSellout(1)}");

            role.RemoveTheme(festival);
            Console.WriteLine($"festival removed: item 501 x{role.GetItemNum(501)}, events left {role.Themes.Values.Count()}");

            foreach (Mail mail in MailComponentSystem.GetMails(role.Guid))
            {
                string attach = string.Join(", ", mail.Attach.ConvertAll(b => $"{b.ClassId} x{b.Amount}"));
                Console.WriteLine($"mail \"{mail.Title}\": {mail.Content} [{attach}]");
            }
        }
    }
}
