/*
 * Static extension methods hold the game logic for many kinds of timed activity (Theme subclasses)
 * and for the Role that owns them. OnStart, OnStep, OnStop and the daily pass behind UpdateDaily
 * each switch on the concrete theme type, then seed or reset that theme's counters, teams, items
 * and mails. A new activity type usually needs a case in several of these switches. Progress and
 * claim state sit in theme fields and in indexed stores such as Theme.BonusFlag,
 * Theme.TaskBonusFlag, Theme.TaskProgValue and ProgFragValue. The query helpers (IsFinish,
 * GetTaskProg, IsTaskFinish, FirstUnBonus) read those stores back against config conditions.
 * Region blocks add mini-game rules on the same store: card matching, quiz timers, void-clash
 * levels and saved layouts, and region-survey rewards.
 */
using ETModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ETHotfix
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public static partial class ThemeExtension
    {
        /// <summary>
        /// Runs when a theme begins and seeds its starting state. C# takes the first case that
        /// matches, so a subclass must appear above any base class it shares a case list with.
        /// Types with no case start with whatever values they were constructed with.
        /// </summary>
        public static void OnStart(this Theme self)
        {
            switch (self)
            {
                // These sign-in style themes store the local day number of StartTime in ProgValue.
                // Later code can then compare day numbers against a fixed start day instead of
                // storing a separate field.
                case ThemeSign _:
                case ThemeVipLogin2:
                case ThemeVipLogin:
                case ThemeStepCharge:
                case ThemeFavorLoginPass:
                    self.ProgValue = DateMgr.Game.GetLocalDay(self.StartTime);
                    break;
                case ThemeHeroGrade _:
                {
                    // RefConfig from the theme config is the default unit whose favor record is
                    // tracked.
                    ThemesConfig config = self.GetConfig();
                    int refValue = config.RefConfig;
                    ThemeHeroFavorConfig heroFavorConfig = ThemeHeroFavorConfigCategory.Instance.Get(config.GroupId);
                    if (heroFavorConfig != null)
                    {
                        // When a hero-favor group exists for the config's GroupId, its first hero
                        // replaces RefConfig. HeroList must then hold at least one entry, or
                        // indexing throws.
                        refValue = heroFavorConfig.HeroList[0];
                    }

                    // Progress starts from the role's existing HeroFavor record for that unit, so
                    // favor earned before the theme opened already counts.
                    self.ProgValue = self.Domain.GetRecord(RecordType.HeroFavor, refValue);
                    break;
                }
                case ThemeHeroPlay theme:
                {
                    // OnDaily tops the cost item up to five before anything else, so a fresh run
                    // starts with a full daily allowance.
                    theme.OnDaily();
                    theme.ProgValue3 = 0;

                    // Special units left by a previous run of this theme are removed first, so a
                    // restart does not stack duplicate heroes.
                    List<UnitEns> unitEnsList = self.Domain.SpecialUnit.GetUnitEnsList(UnitEnsType.ThemeHero);
                    if (unitEnsList != null)
                    {
                        foreach (UnitEns unitEns in unitEnsList)
                        {
                            self.Domain.RemoveSpecialUnit(unitEns.IID, "新英雄活动");
                        }
                    }

                    // A slot of 0 means no automatic placement; the check before UnitUp relies on
                    // that sentinel.
                    int autoUnitSolt = 0;
                    UnitEns autoUnitEns = null;

                    if (ThemeHeroPrepareConfigCategory.Instance.CheckGroups(theme))
                    {
                        Dictionary<int, ThemeHeroPrepareConfig> groups = ThemeHeroPrepareConfigCategory.Instance.GetGroups(theme);
                        // Only the first entry of the prepared group is used; further entries in
                        // the dictionary are ignored here.
                        ThemeHeroPrepareConfig config = groups.First().Value;
                        if (config != null)
                        {
                            foreach (int item in config.Units)
                            {
                                long iid = 0L;
                                // Each id in config.Units becomes a level-1 hero special unit with
                                // the configured quality. AddSpecialUnit writes the new instance
                                // id into iid by ref, and GetUnit reads the unit back through it.
                                self.Domain.AddSpecialUnit(ref iid, item, 1, "新英雄活动", (int) UnitType.Hero, 1, config.Quality);
                                UnitEns unitEns = self.Domain.GetUnit(iid);
                                if (unitEns != null)
                                {
                                    if (unitEns.Type == (int) UnitType.Hero)
                                    {
                                        // Only units that really came back as heroes get the
                                        // configured level; a null or non-hero unit keeps its
                                        // defaults.
                                        unitEns.Level = config.Level;
                                    }
                                }

                                // The matching unit is remembered even when GetUnit returned null;
                                // the null check before UnitUp covers that case.
                                if (config.AutoUnit == item)
                                {
                                    autoUnitEns = unitEns;
                                    autoUnitSolt = config.AutoUnitSolt;
                                }
                            }
                        }
                    }

                    TeamEns autoTeamEns = null;
                    // The ThemeHero team is created only when missing. When it already exists, its
                    // layout is kept and the auto unit is not placed into it.
                    if (!self.Domain.ExistTeam(TeamType.ThemeHero))
                    {
                        autoTeamEns = self.Domain.Teams.Create((int) TeamType.ThemeHero);
                        if (autoUnitEns != null && autoUnitSolt != 0)
                        {
                            autoTeamEns.UnitUp(autoUnitSolt, autoUnitEns);
                        }
                    }

                    break;
                }
                case CarnivalDungeon carnivalDungeon:
                {
                    // Difficulty level is derived from the role's MaxPower through the
                    // power-to-level table and stored as ProgValue.
                    int level = CarnivalDungeonPowerConfigCategory.Instance.GetPowerToLevel(self.Domain.MaxPower);
                    carnivalDungeon.ProgValue = level;
                    break;
                }
                case RallyRush rallyRush:
                    // Start stake of 6, the same value ResetDaily(RallyRush) writes each day.
                    rallyRush.BetCoin = 6;
                    break;
                case RallyPuzzle rallyPuzzle:
                {
                    // Any puzzle item left from an earlier run is dropped at start, so counts
                    // begin at zero.
                    int itemId = self.GetConfig().GetItem();
                    int num = self.Domain.GetItemNum(itemId);
                    if (num > 0)
                    {
                        self.Domain.DropItem(itemId, "活动过期");
                    }

                    break;
                }
                case BossRelayBattle _:
                {
                    // The true argument here and false in OnStop pick which config list
                    // GetConfigsByTheme returns for creating and dropping teams. A null list means
                    // no teams for this theme.
                    List<RoleTeamConfig> configsByTheme = RoleTeamConfigCategory.Instance.GetConfigsByTheme(self.ID, true);
                    if (configsByTheme == null)
                    {
                        break;
                    }

                    foreach (RoleTeamConfig roleTeamConfig in configsByTheme)
                    {
                        self.Domain.Teams.Create(roleTeamConfig.Id);
                    }

                    break;
                }
                case BossRiseBattle _:
                {
                    // Creating the BossRise team only when absent makes a repeated start
                    // idempotent.
                    if (self.Domain.ExistTeam(TeamType.BossRise))
                    {
                        break;
                    }

                    self.Domain.Teams.Create((int) TeamType.BossRise);
                    break;
                }
                case IceSnowHouse iceSnowHouse:
                {
                    // Fills diamond-task slots 1 to 3. GetRandomTask gives weight 0 to ids already
                    // stored, so each new slot draws an id not yet present in the other slots.
                    for (int j = 1; j <= 3; j++)
                    {
                        IceSnowHouse.DiamondTaskFlag.Set(self, j, iceSnowHouse.GetRandomTask(0).Item2);
                    }

                    break;
                }
                case IceSnowVip _:
                {
                    // A missing config or second category leaves ProgValue untouched.
                    ThemeConfigCategory configCategory = self.GetConfig()?.GetCategory2<ThemeConfigCategory>();
                    if (configCategory == null)
                    {
                        break;
                    }

                    ThemeConfig config = configCategory.GetConfig(0, 0);
                    // Progress is the first bonus amount of the global row times (Step + 1). For
                    // example, amount 50 at Step 2 gives 150. OnDaily(IceSnowVip) later adds one
                    // more amount per day.
                    self.ProgValue = config.GetFirstBonus().Amount * (self.Step + 1);

                    break;
                }
                case ThemeGodFall themeGodFall:
                {
                    ThemesConfig config = self.GetConfig();
                    // Joining is skipped when the theme is still locked for this role or the role
                    // has already joined the GodFall area.
                    if (!config.IsUnlock(self.Domain) || self.Domain.GodFallInfo.IsJoin())
                    {
                        break;
                    }

                    // A missing Player counts as not logged in through the ?? false fallback,
                    // which leads to the error log instead of a join.
                    if (self.Domain.Player?.IsLogined ?? false)
                    {
                        self.Domain.Player.JoinAreaGodFall();
                    }
                    else
                    {
                        Log.Error($"玩家{self.Domain.Guid} 未登录，无法加入神陨");
                    }

                    break;
                }
                case ThemeCampWar _:
                    // A new camp-war season starts by clearing the stored season data on the role.
                    self.Domain.CampWarInfo.ClearSeasonData();
                    break;
                case ThemeLuckyCode _:
                {
                    // Lucky-code progress starts at 100; ResetDaily(ThemeLuckyCode) later replaces
                    // it with the profile's LastActive value.
                    self.ProgValue = 100;
                    break;
                }
                case ThemeWelcomeBackBase backBase:
                {
                    // Same daily routine as OnStep, so the welcome-back state is evaluated as soon
                    // as the theme starts.
                    backBase.OnDailyUpdateWelcomeBack();
                    break;
                }
                case ThemeNewSpringSign sign:
                {
                    // Three make-up sign-ins are granted at start. Today is signed only if the
                    // player is connected; otherwise the next ResetDaily signs when the player is
                    // online.
                    sign.Retroactive = 3;

                    if (sign.Domain?.Player?.IsConnected == true)
                    {
                        sign.OnSign();
                    }


                    break;
                }
                case SpringAppointment springAppointment:
                {
                    // Whole days since start, by integer division. For example, 2.5 days after
                    // StartTime gives passDay 2.
                    long passDay = (DateMgr.Game.Now - springAppointment.StartTime) / DateMgr.DayTime;
                    Dictionary<int, ThemeConfig> configs = springAppointment.GetConfigs();

                    foreach (var pair in configs)
                    {
                        int no = pair.Key;

                        // Entry No 0 holds global data, not a sub-activity with tasks, so it is
                        // skipped.
                        if (no == 0) //全局数据
                            continue;

                        SpringAppointmentConfig config = (SpringAppointmentConfig) pair.Value;
                        List<ThemeTaskConfig> tasks = springAppointment.GetTaskCategory().GetTasks(no);
                        // AddProg[passDay] applies only when the array exists and passDay lies
                        // inside it; otherwise 0 is added. For example, AddProg {5,5,10} with
                        // passDay 2 gives 10.
                        int addProg = config.AddProg?.Length > passDay && passDay >= 0 ? config.AddProg[passDay] : 0;

                        foreach (ThemeTaskConfig task in tasks)
                        {
                            // The added amount is capped at each task's Cond. With Cond 8 and
                            // addProg 10, 8 is added, so no task overshoots its target on start.
                            springAppointment.AddTaskProgress(task.Id, Math.Min(task.Cond, addProg), task.Task);
                        }
                    }

                    break;
                }

                case VoidClashBattle voidClashBattle:
                    // Void-clash setup lives in StartVoidClash, which resets levels, scores, teams
                    // and recommended levels.
                    voidClashBattle.StartVoidClash();
                    break;
            }
        }

        /// <summary>
        /// Runs when a theme ends or is removed, turning leftover items into mail and dismantling
        /// activity teams. Types without a case need no cleanup.
        /// </summary>
        public static void OnStop(this Theme self)
        {
            switch (self)
            {
                case ThemeMain _:
                {
                    ThemesConfig config = self.GetConfig();
                    // Without an expiring item list there is nothing to convert or drop.
                    if (config.Items == null)
                    {
                        break;
                    }

                    // All conversions gather in one BonusInfos, so the player gets a single mail
                    // for every expired item.
                    BonusInfos bonus = BonusInfos.Create();
                    foreach (int expireItemId in config.Items)
                    {
                        int num = self.Domain.GetItemNum(expireItemId);
                        if (num > 0)
                        {
                            // Each expired item is valued before it is dropped.
                            ExpiredItemConfig expiredItemConfig = ExpiredItemConfigCategory.Instance.Get(expireItemId);
                            if (expiredItemConfig != null)
                            {
                                // With a conversion row, the payout is count times ItemNum of the
                                // target item; for example, 3 items at ItemNum 50 give 150.
                                // Without a row, item 1001 is paid one for one.
                                bonus.AddToClass(expiredItemConfig.ItemId, num * expiredItemConfig.ItemNum);
                            }
                            else
                            {
                                bonus.AddToClass(1001, num);
                            }

                            // The item is dropped only after its value has been added to the
                            // bonus, so nothing is lost between the two steps.
                            self.Domain.DropItem(expireItemId, "活动过期");
                        }
                    }

                    // No mail is posted when the player held none of the expiring items.
                    if (bonus.IsEmpty)
                    {
                        break;
                    }

                    // The mail title and body come from the theme name, and the attachment uses
                    // the same reason string as the drops above.
                    MailComponentSystem.Post(Mail.Personal
                        .Create(ActivitiesConfig.GetMailExpiredTitle(config.Name),
                            ActivitiesConfig.GetMailExpiredContent(config.Name)).SetAttach(bonus.ToArray(), "活动过期"),
                        self.Domain.Guid);
                    break;
                }

                case ThemeRedPacket _:
                {
                    ThemeConfigCategory configCategory = self.GetCategory();
                    foreach (int itemId in configCategory.Keys)
                    {
                        // Every key of this theme's config category is used as an item id and
                        // dropped, so a red-packet theme must key its configs by item id.
                        self.Domain.DropItem(itemId, "活动过期");
                    }

                    break;
                }
                case BossRelayBattle _:
                {
                    // false selects the teardown list, which pairs with the true list used to
                    // create teams in OnStart.
                    List<RoleTeamConfig> configsByTheme = RoleTeamConfigCategory.Instance.GetConfigsByTheme(self.ID, false);
                    if (configsByTheme == null)
                    {
                        break;
                    }

                    foreach (RoleTeamConfig roleTeamConfig in configsByTheme)
                    {
                        self.Domain.Teams.Drop(roleTeamConfig.Id);
                    }

                    break;
                }
                case ThemeHeroPlay _:
                    // Drops the ThemeHero team that OnStart created, along with its layout.
                    self.Domain.Teams.Drop((int) TeamType.ThemeHero);
                    break;
                case ThemeGodFall themeGodFall:
                {
                    // The expiry bonus is attempted only when GodFallInfo reports it can still be
                    // paid.
                    if (!themeGodFall.Domain.GodFallInfo.CanExpireBonus())
                        break;
                    themeGodFall.Domain.GodFallInfo.TryDoExpireBonus();
                    break;
                }
                case ThemeCampWar _:
                    // Revokes the role's faction choice when the camp-war activity ends; its
                    // season data was already cleared on start.
                    self.Domain.CampWarInfo.RevokeFactionOnActivityEnd();
                    break;
                case VoidClashBattle _:
                {
                    // The void-clash item is dropped when any is left, mirroring the same drop in
                    // StartVoidClash.
                    int itemId = self.GetConfig().GetItem();
                    if (self.Domain.GetItemNum(itemId) > 0)
                        self.Domain.DropItem(itemId, "魔渊鏖战");
                    break;
                }
            }
        }

        /// <summary>
        /// Runs at each step boundary of a multi-step theme. Most cases reset per-step counters and
        /// task claims so the next step starts fresh.
        /// </summary>
        public static void OnStep(this Theme self)
        {
            switch (self)
            {
                case ThemeDailyCharged _:
                    // Daily-charge themes clear both accumulated progress and claim flags, so the
                    // step's rewards can be earned again.
                    self.ProgValue = 0;
                    self.ClearBonused();
                    break;
                case ThemeGiftDailyTask _:
                    // Same as above, but for task claim flags instead of plain bonus flags.
                    self.ProgValue = 0;
                    self.ClearTaskBonused();
                    break;
                case ThemeTask _:
                    // Only tasks marked Reset == 1 in config are cleared; see ResetDailyTask.
                    self.ResetDailyTask();
                    break;
                case ThemeKuroshioJoy _:
                case ThemeKuroshio _:
                    self.ResetDailyTask();
                    break;
                case CarnivalCard carnivalCard:
                    carnivalCard.ResetDaily();
                    break;
                case YummyFlappy yummyFlappy:
                    yummyFlappy.ResetDaily();
                    break;
                case RallyRush rallyRush:
                    // RecycleRushCoin must run before ResetDaily, which overwrites BetCoin with 6.
                    // In the other order, the default stake would be ranked instead of the real
                    // bet.
                    rallyRush.RecycleRushCoin();
                    rallyRush.ResetDaily();
                    break;
                case RallyMatch rallyMatch:
                    rallyMatch.ResetDaily();
                    break;
                case IceSnowDraw iceSnowDraw:
                    iceSnowDraw.ResetDaily();
                    break;
                case HalloweenDraw halloweenDraw:
                    halloweenDraw.ResetDaily();
                    break;
                case SpringOutingDraw springOutingDraw:
                    springOutingDraw.ResetDaily();
                    break;
                case ValentineQuestion valentineQuestion:
                    valentineQuestion.ResetDaily();
                    break;
                case MidAutumnStack midAutumnStack:
                    midAutumnStack.ResetDaily();
                    break;
                case ThemeGroupTask themeGroupTask:
                    themeGroupTask.ResetDaily();
                    break;
                case CarnivalDungeon carnivalDungeon:
                    // Dungeon steps use ResetStep, which shifts difficulty from the last best
                    // damage instead of only zeroing counters.
                    carnivalDungeon.ResetStep();
                    break;
                case YummySynthesis yummySynthesis:
                    yummySynthesis.ResetDaily();
                    break;
                case DodgeBall dodgeBall:
                    dodgeBall.ResetDaily();
                    break;
                case BubbleDragon bubbleDragon:
                    bubbleDragon.ResetDaily();
                    break;
                case ThemeWelcomeBackBase backBase:
                    // Welcome-back themes repeat their daily evaluation at each step boundary as
                    // well.
                    backBase.OnDailyUpdateWelcomeBack();
                    break;
                case ThemeJumpMapGame jumpMapGame:
                    jumpMapGame.ResetDaily();
                    break;
                case ThemeMergeBigWatermelon mergeBigWatermelon:
                    mergeBigWatermelon.ResetDaily();
                    break;
                case PaperKite paperKite:
                    paperKite.ResetDaily();
                    break;
            }
        }

        /// <summary>
        /// 主要用于创建时选择等参数设置
        /// </summary>
        public static void SetStep(this Theme self, int step)
        {
            // Only stores the step; no counters are reset, unlike OnStep.
            self.Step = step;
        }

        public static void RemoveTheme(this Role self, Theme theme)
        {
            // OnStop runs while the theme is still in the role's container, so its expiry logic
            // sees the final state before removal.
            theme.OnStop();
            self.Themes.Remove(theme.Index);
        }

        public static void AddProgress(this Theme self, int no, int num = 1)
        {
            // No 0 addresses the shared ProgValue; any other number is a sub-entry counter in
            // ProgFragValue.
            if (no == 0)
            {
                self.ProgValue += num;
            }
            else
            {
                self.ProgFragValue.Add(self, no, num);
            }
        }

        public static void SubProgress(this Theme self, int no, int num = 1)
        {
            if (no == 0)
            {
                // The shared counter is clamped at zero. For example, ProgValue 3 minus 5 gives 0,
                // not -2.
                self.ProgValue = Math.Max(0, self.ProgValue - num);
            }
            else
            {
                self.ProgFragValue.Sub(self, no, num);
            }
        }

        /// <summary>
        /// 以增加的方式
        /// </summary>
        public static void AddProgressValue(this Theme self, int value)
        {
            self.ProgValue += value;
        }

        /// <summary>
        /// 累加任务进度
        /// </summary>
        public static void AddTaskProgress(this Theme self, int key, int value, ThemeTaskPoolConfig config)
        {
            // When the task pool config names a DataKey, the running total is kept in that named
            // int. Several tasks sharing the key then share one counter.
            if (!string.IsNullOrEmpty(config.DataKey))
            {
                value += self.GetInt(config.DataKey);
                self.SetInt(config.DataKey, value);
            }
            else
            {
                // Without a DataKey, progress is added under the task key in Theme.TaskProgValue.
                Theme.TaskProgValue.Add(self, key, value);
            }
        }

        /// <summary>
        /// 增加活动进度
        /// </summary>
        /// <param name="self"></param>
        /// <param name="id">活动id</param>
        /// <param name="value"></param>
        /// <param name="arg"></param>
        public static void AddThemeProg(this Role self, int id, int value = 1, int arg = 0)
        {
            // Forwards to the ThemeComponent singleton, which resolves the activity id and applies
            // the progress.
            SingleComponent<ThemeComponent>.Instance.AddTaskProg(self, id, value, arg);
        }

        /// <summary>
        /// 设置已购买的vip等级活动
        /// </summary>
        /// <param name="self"></param>
        /// <param name="no">子活动No</param>
        public static void SetBuyGroupVip(this Theme self, int no)
        {
            // Sub-activity 0 is ignored, so its bit is never set. Other numbers set bit no in the
            // bought mask, read through a local because SetBit needs a ref.
            if (no != 0)
            {
                int a = self.BuyGroupVip;
                BitsHelper.SetBit(ref a, no, true);
                self.BuyGroupVip = a;
            }
        }

        /// <summary>
        /// 设置已领取的vip等级活动
        /// </summary>
        /// <param name="self"></param>
        /// <param name="no">子活动No</param>
        public static void SetGroupVip(this Theme self, int no)
        {
            // Same bit scheme as SetBuyGroupVip, but on the claimed mask that IsGroupVip reads.
            if (no != 0)
            {
                int a = self.GroupVip;
                BitsHelper.SetBit(ref a, no, true);
                self.GroupVip = a;
            }
        }


        /// <summary>
        /// 增加累计奖励道具
        /// 道具类型需要配置张数上限
        /// </summary>
        [SuppressMessage("Style", "IDE1006:命名样式", Justification = "<挂起>")]
        public static void AddThemeItem(this Role self, int classId, int amount, string logFrom,
            int magicType = 0)
        {
            // Finds every theme id that tracks this item. Only the first one the role currently
            // holds is credited, and the loop stops there.
            List<int> list = ThemesConfigCategory.Instance.GetIDByItem(classId);
            if (list != null)
                foreach (int id in list)
                {
                    Theme theme = self.GetTheme(id);
                    if (theme != null)
                    {
                        // The reward counts as theme progress as well as item gain, and the new
                        // total is logged.
                        theme.ProgValue += amount;
                        int now = theme.ProgValue;
                        // The reward is granted only inside the loop. When no matching theme is
                        // held, the call grants nothing and logs nothing.
                        self.AddReward(classId, amount, magicType);
                        LogUtil.LogItem(self, classId, now, amount, logFrom);
                        break;
                    }
                }
        }
        
        /// <summary>
        /// 增加周卡
        /// 于增加时判断时间
        /// </summary>
        /// <param name="self"></param>
        [SuppressMessage("Style", "IDE1006:命名样式", Justification = "<挂起>")]
        public static void AddWeekCard(this Role self, int classId, int amount, string logFrom, int magicType = 0)
        {
            // Zero or negative amounts are ignored.
            if (amount > 0)
            {
                int day = self.Daily.Day;
                for (int i = 0; i < amount; i++)
                {
                    // Each card is its own item entry with num 1. Every card then carries its own
                    // start day from SetWeekCardStartTime instead of sharing one stack.
                    ItemEns itemEns = self.Items.Add(self.BuildGUID(), new DData("ClassId", classId, "num", 1));
                    itemEns.SetWeekCardStartTime(day);
                }

                // One reward notice covers the whole batch, and the log records the new total
                // held.
                self.AddReward(classId, amount, magicType);
                int num = self.GetItemNum(classId);
                LogUtil.LogItem(self, classId, num, amount, logFrom);
            }
        }

        public static void SetDrawTimes(this ThemeWishDraw self, int index, int times)
        {
            ThemeWishDraw.DrawTimesValue.Set(self, index, times);
        }

        public static int GetDrawTimes(this ThemeWishDraw self, int index)
        {
            return ThemeWishDraw.DrawTimesValue.Get(self, index);
        }
        
        public static void SetFirstItemGuard(this ThemeWishDraw self, int index)
        {
            // Marks the first-item guard for a draw index as used; CheckFirstItemGuard reads the
            // same flag.
            ThemeWishDraw.FirstItemGuardValue.Set(self, index, true);
        }
        
        public static bool CheckFirstItemGuard(this ThemeWishDraw self, int index)
        {
            return ThemeWishDraw.FirstItemGuardValue.Check(self, index);
        }


        #region 1.嘉年华扑克

        /// <summary>
        /// 倒计时加时
        /// </summary>
        public static void TryAddTime(this CarnivalCard self, int time)
        {
            // Extensions can push the timer no further than 1800 past the game's start time.
            long maxTime = self.PlayTime + 1800;
            long overTime = self.OverTime;
            if (overTime >= maxTime)
                return; //限制倒计时增加

            // Worked example: PlayTime 1000, OverTime 2790, time 20 gives 2810, cut back to the
            // 2800 cap. When OverTime is already at 2800 the method returns early.
            overTime += time;
            if (overTime > maxTime)
                overTime = maxTime;
            self.OverTime = overTime;
        }

        /// <summary>
        /// 尝试结算当前游戏
        /// 若未通关且时间未结束返回false
        /// </summary>
        /// <param name="force">强制进行结算</param>
        public static bool TryBalance(this CarnivalCard self, bool force = false)
        {
            // Level 0 or below means no game is running (see IsBalanced), so there is nothing to
            // settle.
            int level = self.Level;
            if (level <= 0)
                return false;

            // The card count for the level, taken from config, is also the number of flips needed
            // to clear it.
            int num = CommonConfig.CarnivalCardLevelNum[level];
            int now = DateMgr.Game.Now;
            long overTime = self.OverTime;
            // Settlement is refused only when time remains, it is not forced, and not every card
            // is flipped. Any of those alone lets it proceed.
            if (now < overTime && !force && self.GetCardTotalFinish(num) < num) //时间未到，且未完成
                return false;


            // Level 3 is the scoring round; earlier levels award bonuses instead.
            if (level == 3) //最后关记录分数
            {
                // A zero score skips both the best-score update and the ranking.
                int score = self.Score;
                if (score > 0)
                {
                    if (score > self.MaxScore)
                        self.MaxScore = score;

                    long playTime = self.PlayTime;
                    int time = 0;
                    // Elapsed time is now minus PlayTime while inside the window, otherwise the
                    // full window. For example, PlayTime 1000, OverTime 1600: now 1500 gives 500,
                    // now 1700 gives 600.
                    if (now > playTime && now < overTime)
                        time = (int) (now - playTime);
                    else
                        time = (int) (overTime - playTime);
                    // BuildScore combines raw score and time into the ranked value. ProgValue
                    // holds this run's value; ProgValue2 holds the best, which alone is sent to
                    // the rank.
                    score = CarnivalCard.BuildScore(score, time);
                    self.ProgValue = score;
                    if (score > self.ProgValue2)
                    {
                        self.ProgValue2 = score;
                        SingleComponent<ThemeComponent>.Instance.TryInsertRank(self.Domain, self, score);
                    }
                }
            }
            else if (!self.IsBonused(level))
            {
                // Normal levels award their bonus once, and only when every card was flipped
                // before the deadline. A forced or timed-out settlement gives nothing.
                if (now <= overTime && self.GetCardTotalFinish(num) >= num)
                {
                    SingleComponent<ThemeComponent>.Instance.DoBonus(self.Domain, self.ID, level);
                }
            }

            // Cleanup runs on every successful settlement, whether or not a bonus or score was
            // recorded.
            self.Cleanup(num);

            return true;
        }

        public static void Cleanup(this CarnivalCard self, int num)
        {
            // Level 0 marks the game as settled for IsBalanced and makes later TryBalance calls
            // return false.
            self.Level = 0;
            self.Score = 0;
            self.PlayTime = 0;
            self.OverTime = 0;
            self.SerialTimes = 0;
            CarnivalCard.CardFlag.Clear(self, num);
            CarnivalCard.CardValue.Clear(self, num);
        }

        /// <summary>
        /// 是否可以继续
        /// </summary>
        public static bool TryContinue(this CarnivalCard self)
        {
            // Continuing requires every card of the current board to be flipped.
            int level = self.Level;
            int num = CommonConfig.CarnivalCardLevelNum[level];
            if (self.GetCardTotalFinish(num) < num)
                return false;

            // A cleared board earns 10 more time units, still subject to the 1800 cap in
            // TryAddTime.
            self.TryAddTime(10);
            if (DateMgr.Game.Now >= self.OverTime)
                return false;
            // Same level, fresh board. Level, PlayTime and score are kept, so the run continues.
            self.Generate();
            return true;
        }

        /// <summary>
        /// 完全生成
        /// </summary>
        public static void Generate(this CarnivalCard self, int level)
        {
            // Starts a level: resets this run's score, opens the timer from the level's configured
            // play time, then deals cards.
            int now = DateMgr.Game.Now;
            self.Level = level;
            self.ProgValue = 0; //本关得分
            self.PlayTime = now;
            self.OverTime = now + CommonConfig.CarnivalCardPlayTime[level];
            self.Generate();
        }

        /// <summary>
        /// 仅生成卡牌
        /// </summary>
        /// <param name="self"></param>
        public static void Generate(this CarnivalCard self)
        {
            int level = self.Level;
            int num = CommonConfig.CarnivalCardLevelNum[level];
            // Level 3 draws card types from the final-round weights; other levels use the normal
            // weights.
            int[] weights = level == 3 ? CommonConfig.CarnivalCardFinalProp : CommonConfig.CarnivalCardNormalProp;
            List<int> configIds = GenerateCards(num, weights);
            CarnivalCard.CardFlag.Clear(self, 1);
            for (int i = 0; i < num; i++)
            {
                // Board positions are 1-based, so card i of the shuffled list goes to slot i + 1.
                self.SetCardValue(i + 1, configIds[i]);
            }
        }

        /// <summary>
        /// 添加自动战斗的收集卡次数
        /// </summary>
        public static void AddAutoCardNum(this CarnivalCard self, int level)
        {
            // Counts cards from an automatic run without building a board. Only one card of each
            // pair is counted.
            int num = CommonConfig.CarnivalCardLevelNum[level];
            int[] weights = level == 3 ? CommonConfig.CarnivalCardFinalProp : CommonConfig.CarnivalCardNormalProp;
            List<int> configIds = GenerateCardPairs(num, weights);
            foreach (var configId in configIds)
            {
                CarnivalCardPoolConfig config = CarnivalCardPoolConfigCategory.Instance.Get(configId);
                // Timing-type cards and unknown config ids do not count toward the daily or total
                // collection numbers.
                if (config != null && !config.IsTiming)
                {
                    self.AddDailyCardNum(config.Type, 1);
                    self.AddTotalCardNum(config.Type, 1);
                }
            }

            // An automatic run counts as clearing every pair in a row, so MaxSerialTimes becomes
            // at least num / 2. For example, 12 cards give 6.
            self.MaxSerialTimes = Math.Max(self.MaxSerialTimes, num / 2);
        }

        /// <summary>
        /// 随机生成一组卡牌
        /// </summary>
        /// <param name="num"></param>
        /// <param name="weights"></param>
        /// <returns></returns>
        private static List<int> GenerateCards(int num, int[] weights)
        {
            // Takes num / 2 distinct config ids and appends each again to form pairs. For example,
            // num 12 gives 6 ids, then 12 entries, shuffled into board order.
            List<int> configIds = GenerateCardPairs(num, weights);
            for (int i = 0, n = num / 2; i < n; i++)
            {
                configIds.Add(configIds[i]);
            }

            RandomX.I.Disorder(configIds);
            return configIds;
        }

        /// <summary>
        /// 随机生成一组卡牌配置
        /// 每个类型各两个ID无序
        /// </summary>
        /// <param name="num"></param>
        /// <param name="weights"></param>
        /// <returns></returns>
        private static List<int> GenerateCardPairs(int num, int[] weights)
        {
            // 选择卡牌，key:卡牌类型,value:选择次数
            Dictionary<int, int> multis = RandomX.I.SelectMulti(weights, num / 2);
            // 调整选择卡牌的超额
            int extra = 0;
            // When a type was picked more times than it has distinct cards, the surplus is moved
            // off that type. For example, 5 picks of a type with 3 cards keep 3 and add 2 to
            // extra.
            foreach (var pair in multis)
            {
                List<int> cards = CarnivalCardPoolConfigCategory.Instance.GetConfigs(pair.Key);
                int count = cards.Count;
                if (pair.Value > count)
                {
                    extra += pair.Value - count;
                    multis[pair.Key] = count;
                }
            }

            // The moved picks go to type 0, so the total pick count stays num / 2.
            if (extra > 0)
                multis.AddValue(0, extra);
            // 选出卡牌
            List<int> configIds = new List<int>(num);
            foreach (var pair in multis)
            {
                List<int> cards = CarnivalCardPoolConfigCategory.Instance.GetConfigs(pair.Key);
                // SelectItems appends pair.Value ids from that type's pool straight into
                // configIds.
                RandomX.I.SelectItems(cards, pair.Value, configIds);
            }

            return configIds;
        }

        /// <summary>
        /// 结算嘉年华周卡
        /// </summary>
        private static void BalanceWeekCard(this Role role)
        {
            // Pays out week-card daily rewards by mail for each day between the last payout and
            // today, stopping at the card's deadline.
            int day = DateMgr.Game.GetDayStartTime();
            foreach (ThemeWeekCardConfig config in ThemeWeekCardConfigCategory.Instance.Values)
            {
                long deadLine = role.Charge.GetWeekCardDeadLine(config.DeadLine);
                // A deadline of 0 or less means the role has no active card of this kind.
                if (deadLine <= 0)
                    continue;

                // Payout runs up to today's day start or the deadline, whichever is earlier.
                long now = deadLine;
                if (day < now)
                    now = day;
                long balance = role.Charge.GetWeekCardBalance(config.Balance);
                if (balance < now)
                {
                    // Days already used from the card's 7. For example, a deadline 7 days after
                    // the last payout gives num 0.
                    int num = 7 - (int) (deadLine - balance) / DateMgr.DayTime;
                    // The payout mark moves forward before the mails are posted, so a second call
                    // the same day finds nothing to pay.
                    role.Charge.SetWeekCardBalance(config.Balance, now);
                    // One mail per whole day. For example, a payout mark two days before today
                    // gives mails for days num + 1 and num + 2, dated one and two days after the
                    // old mark.
                    long span = (now - balance) / DateMgr.DayTime;
                    for (int i = 1; i <= span; i++)
                    {
                        MailComponentSystem.Post(Mail.Personal
                            .Create(ActivitiesConfig.GetMailDailyTitle(config.Name),
                                ThemesConfig.GetMailWeekCard(config.Name, num + i))
                            .SetAttach(BonusInfo.Build(config.Item, config.Daily), config.Name)
                            .SetSendTime(balance + i * DateMgr.DayTime), role.Guid);
                    }
                }
            }
        }

        #endregion


        #region 2.黑潮欢快庆

        public static void SetKuroshioJoyDailyValue(this ThemeKuroshioJoy self, int index)
        {
            ThemeKuroshioJoy.DailyValue.Set(self, index, true);
        }

        #endregion

        #region 2.黑潮日趣

        public static void SetKuroshioDailyValue(this ThemeKuroshio self, int index)
        {
            ThemeKuroshio.DailyValue.Set(self, index, true);
        }

        #endregion

        #region 4. 周年庆，维克多的再起

        public static void SetDrawBonus(this ThemePresent self, int index, int item)
        {
            ThemePresent.BonusItemValue.Set(self, index, item);
        }

        #endregion

        #region 5.酒桌RUSH

        /// <summary>
        /// 回收押注的Coin
        /// </summary>
        public static void RecycleRushCoin(this RallyRush self)
        {
            if (self.BetCoin >= 0)
            {
                // Each staked coin adds 400 to the ranked total; the default stake of 6 adds 2400.
                // The rank is refreshed with the new ProgValue2.
                self.ProgValue2 += self.BetCoin * 400;
                SingleComponent<ThemeComponent>.Instance.TryInsertRank(self.Domain, self, self.ProgValue2);
            }
        }

        #endregion

        #region 6.情人节夜之星诗会

        public static bool TryBalance(this ValentineQuestion self, bool init = false)
        {
            // A round is settled at most once; GenerateAll clears IsBalanced for the next one.
            if (self.IsBalanced)
                return false;

            int now = DateMgr.Game.Now;
            long overTime = self.OverTime;
            int score = self.Score;
            // Only a positive score updates the best score, round progress and rank.
            if (score > 0)
            {
                if (score > self.MaxScore)
                    self.MaxScore = score;

                // The elapsed time is computed the same way as in CarnivalCard.TryBalance but is
                // not used in the score here.
                long playTime = self.PlayTime;
                int time = 0;
                if (now > playTime && now < overTime)
                    time = (int) (now - playTime);
                else
                    time = (int) (overTime - playTime);
                self.ProgValue = score;
                if (score > self.ProgValue2)
                {
                    self.ProgValue2 = score;
                    // The step time from config is passed so the rank entry belongs to the current
                    // step.
                    long stepTime = self.GetConfig().GetStepTime(self);
                    SingleComponent<ThemeComponent>.Instance.TryInsertRank(self.Domain, self, score, stepTime);
                }
            }

            // With init set, for example when settling a leftover round, the task bonus is skipped
            // and only the score and cleanup happen.
            if (!init)
            {
                // A null result from CheckBonusTask means the task bonus for the current step day
                // is claimable, and the theme's handler grants it.
                string error = SingleComponent<ThemeComponent>.Instance.CheckBonusTask(self.Domain, self.ID, self.StepDays);
                if (error == null)
                {
                    IThemeHandler handler = SingleComponent<ThemeComponent>.Instance.GetHandler(self.ID);
                    handler.DoBonusTask(self.Domain, self.StepDays);
                }
            }

            // Flags and answers are cleared up to the highest question index configured for this
            // theme.
            self.Cleanup(ThemeQuestionPoolConfigCategory.Instance.GetMaxIndex(self.ID));

            self.IsBalanced = true;

            return true;
        }

        public static void Cleanup(this ValentineQuestion self, int num)
        {
            self.QuestionIndex = 1;
            self.Score = 0;
            self.PlayTime = 0;
            self.OverTime = 0;
            ValentineQuestion.QuestionFlag.Clear(self, num);
            ValentineQuestion.QuestionValue.Clear(self, num);
        }

        /// <summary>
        /// 是否可以继续
        /// </summary>
        public static bool TryContinue(this ValentineQuestion self, int index, int max)
        {
            // No further question exists once index reaches max.
            if (index >= max)
                return false;

            // Early questions (fewer than 10 answered) reset the timer to 11 units.
            if (self.GetQuestionTotalFinish(max) < 10)
            {
                self.TryAddTime(11);
            }
            else
            {
                // Question 10 is a gate: a score below 130 ends the round; otherwise the timer
                // resets to 9.
                if (index == 10)
                {
                    if (self.Score < 130)
                        return false;
                    self.TryAddTime(9);
                }
                else
                {
                    // Questions after the gate get 6 units.
                    self.TryAddTime(6);
                }
            }

            // TryAddTime resets OverTime relative to now, so this fails only when the new limit is
            // not in the future.
            if (DateMgr.Game.Now >= self.OverTime)
                return false;

            // Four values from SelectNFromM(4, 4), each shifted by one, are stored at positions 1
            // to 4 as the answer order for the next question.
            int[] group = RandomX.I.SelectNFromM(4, 4);
            for (int i = 0; i < group.Length; i++)
            {
                self.SetRandomList(i + 1, group[i] + 1);
            }

            return true;
        }

        /// <summary>
        /// 开始新一轮
        /// </summary>
        public static void GenerateAll(this ValentineQuestion self)
        {
            // Starts a round: question 1, not settled, score 0, and a first timer of 10 units from
            // now.
            int now = DateMgr.Game.Now;
            self.QuestionIndex = 1;
            self.IsBalanced = false;
            self.ProgValue = 0;
            self.PlayTime = now;
            self.OverTime = now + 10;
            self.Generate();
        }

        /// <summary>
        /// 完全生成
        /// </summary>
        public static void Generate(this ValentineQuestion self)
        {
            // Every question key of this theme is shuffled and stored at positions 1..count, so
            // each round asks the pool in a new order.
            List<int> ids = ThemeQuestionPoolConfigCategory.Instance.GetGroupKeys(self.ID);
            int num = ids.Count;
            RandomX.I.Disorder(ids);
            ValentineQuestion.QuestionFlag.Clear(self, 1);
            for (int i = 0; i < num; i++)
            {
                self.SetQuestionValue(i + 1, ids[i]);
            }

            int[] group = RandomX.I.SelectNFromM(4, 4);
            for (int i = 0; i < group.Length; i++)
            {
                self.SetRandomList(i + 1, group[i] + 1);
            }
        }

        /// <summary>
        /// 设置倒计时
        /// </summary>
        public static void TryAddTime(this ValentineQuestion self, int time)
        {
            // Sets the deadline to now plus time instead of adding to the old deadline, so time
            // left over is not carried forward.
            self.OverTime = DateMgr.Game.Now + time;
        }

        #endregion

        #region 7.决斗仿真器

        public static bool GetLastGuarantee(this ThemeHeroDraw self)
        {
            // The last-guarantee flag lives under key p8 in the theme's boolean store.
            return self.GetBoolean("p8");
        }

        public static void SetLastGuarantee(this ThemeHeroDraw self, bool value)
        {
            self.SetBoolean("p8", value);
        }

        #endregion

        #region 7.决斗仿真器/嘉年华展示/烂活转盘展览

        /// <summary>
        /// Picks the assign-config group that matches the concrete display type. Other ThemeAssign
        /// types get null.
        /// </summary>
        public static ThemeAssignCategory GetGroupCategory(this ThemeAssign self)
        {
            switch (self)
            {
                case CarnivalDisplay _:
                    return CarnivalDisplayConfigCategory.Instance.GetGroup(self.ID);

                case RallyAssign _:
                    return RallyAssignConfigCategory.Instance.GetGroup(self.ID);

                case MarketDisplay _:
                    return MarketDisplayConfigCategory.Instance.GetGroup(self.ID);

                case YummyDisplay _:
                    return YummyDisplayConfigCategory.Instance.GetGroup(self.ID);
            }

            return null;
        }

        /// <summary>
        /// 计算产出
        /// </summary>
        /// <param name="self"></param>
        public static int GetProduct(this ThemeAssign self)
        {
            // Production per settlement unit is derived from the role, the group config and the
            // Normal and Thrones assignments.
            return ThemeAssignConfig.CalcProduct(self.Domain, self.GetGroupCategory(), self.Normal, self.Thrones);
        }

        /// <summary>
        /// Extension methods bind by static type, so a MarketDisplay held as ThemeAssign would
        /// otherwise take the default branch. The switch forwards it to its own overload.
        /// </summary>
        public static bool Balance(this ThemeAssign self, bool update = true)
        {
            switch (self)
            {
                case MarketDisplay md:
                    return md.Balance(update);
                default:
                    return self.Balance(self.GetProduct(), update);
            }
        }

        public static bool Balance(this MarketDisplay self, bool update = true)
        {
            // Currently the same computation as the default branch, kept as a separate hook for
            // MarketDisplay.
            return self.Balance(self.GetProduct(), update);
        }

        public static bool Balance(this ThemeAssign self, int product, bool update = true)
        {
            // Any exception from settlement is logged and reported as false, so one bad config
            // does not break the caller's loop.
            try
            {
                int item = self.DoBalance(product, update);
                if (item > 0)
                {
                    // Only a positive payout is added to ProgValue and reported as true.
                    self.ProgValue += item;
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return false;
        }

        private static int DoBalance(this ThemeAssign self, int product, bool update)
        {
            int now = DateMgr.Game.Now;
            TimeFactory factory = new TimeFactory(self.BalanceValue, self.BalanceTime, true);
            // Before the factory's next settlement time nothing is paid. With update set,
            // BalanceTime is moved to now.
            if (now < factory.Time)
            {
                if (update)
                {
                    self.BalanceTime = now;
                }

                return 0;
            }

            // Settlement works in 60-unit blocks.
            int unit = 60;
            int num;
            if (product <= 0) //如果没有任何结算，把时间推进，相当于空结算，后续配置变化就不影响
            {
                // With no production, time still advances through an empty settlement, so a later
                // config change does not pay out backdated time.
                num = factory.Balance(unit, 0, 0, now);
            }
            else
            {
                num = factory.Balance(unit, unit, DateMgr.DayTime, now);
                // The factory result is converted to whole blocks and multiplied by production.
                // For example, a result of 300 with product 4 gives 5 * 4 = 20.
                num = (num / unit) * product;
            }

            if (update)
            {
                // A paid settlement stores both the new time and the leftover value. An empty one
                // stores only the advanced time, and only if it changed.
                if (num > 0)
                {
                    self.BalanceTime = factory.Time;
                    self.BalanceValue = factory.Value;
                }
                else if (factory.Time != self.BalanceTime)
                {
                    self.BalanceTime = factory.Time;
                }
            }

            return num;
        }

        #endregion

        #region 11.复诡怪谈之守人节

        /// <summary>
        /// 设置牌面
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetCardValue(this CarnivalCard self, int index, int card)
        {
            // Board values are stored by 1-based position in the CardValue store.
            CarnivalCard.CardValue.Set(self, index, card);
        }

        /// <summary>
        /// 获取牌面
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetCardValue(this CarnivalCard self, int index)
        {
            return CarnivalCard.CardValue.Get(self, index);
        }

        /// <summary>
        /// 翻开牌
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetCardFinish(this CarnivalCard self, int index)
        {
            CarnivalCard.CardFlag.Set(self, index, true);
        }

        /// <summary>
        /// 牌是否被翻开
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsCardFinish(this CarnivalCard self, int index)
        {
            return CarnivalCard.CardFlag.Check(self, index);
        }

        /// <summary>
        /// 翻牌总数
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetCardTotalFinish(this CarnivalCard self, int num)
        {
            // Counts flipped positions from 1 to num, which TryBalance and TryContinue compare
            // with the board size.
            return CarnivalCard.CardFlag.TotalTrue(self, num);
        }

        /// <summary>
        /// 是否已结算
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsBalanced(this CarnivalCard self)
        {
            // Level 0 or below is the settled state that Cleanup writes.
            return self.Level <= 0;
        }

        /// <summary>
        /// 是否超时
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsTimeout(this CarnivalCard self)
        {
            // Timed out strictly after OverTime; the exact deadline still counts as in time.
            return self.OverTime < DateMgr.Game.Now;
        }

        /// <summary>
        /// 是否配对
        /// </summary>
        public static bool IsMatch(this CarnivalCard self, int lhs, int rhs)
        {
            // Positions are 1-based; 0 or negative never matches. Two positions match when their
            // stored config ids are equal.
            if (lhs <= 0 || rhs <= 0)
                return false;

            return self.GetCardValue(lhs) == self.GetCardValue(rhs);
        }

        /// <summary>
        /// 下一个关卡第几关
        /// </summary>
        public static int GetNextLevel(this CarnivalCard self)
        {
            // The next level is the first unclaimed level bonus. When all are claimed
            // (FirstUnBonus returns -1), play stays on level 3.
            int first = self.FirstUnBonus();
            if (first <= 0)
                return 3;
            return first;
        }

        /// <summary>
        /// 挑战次数上限
        /// </summary>
        public static int GetMaxTimes(this CarnivalCard self)
        {
            // Three free attempts plus bought ones.
            return 3 + self.BuyTimes;
        }

        public static bool IsAutoChallengeUnlocked(this CarnivalCard self)
        {
            // Auto challenge needs a non-null theme, play at the final level, and at least three
            // joins at the max level.
            return self != null
                   && self.GetNextLevel() == 3
                   && self.MaxLevelJoinTimes >= 3;
        }

        /// <summary>
        /// 参与时限
        /// </summary>
        public static long GetJoinLimitTime(this CarnivalCard self)
        {
            // Joining closes 10800 before EndTime.
            return self.EndTime - 10800;
        }

        #endregion

        #region 11.嘉年华灯谜去重计数

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddDailyCardNum(this CarnivalCard self, int type, int value)
        {
            // Card types are shifted by one before indexing, so type 0 is stored under key 1.
            CarnivalCard.DailyCardNum.Add(self, type + 1, value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetDailyCardNum(this CarnivalCard self, int type)
        {
            return CarnivalCard.DailyCardNum.Get(self, type + 1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ClearDailyCardNum(this CarnivalCard self)
        {
            CarnivalCard.DailyCardNum.Clear(self);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddTotalCardNum(this CarnivalCard self, int type, int value)
        {
            CarnivalCard.TotalCardNum.Add(self, type + 1, value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetTotalCardNum(this CarnivalCard self, int type)
        {
            return CarnivalCard.TotalCardNum.Get(self, type + 1);
        }

        #endregion

        #region 12.嘉年华魔王境

        /// <summary>
        /// 重置时间
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long GetResetTime(this CarnivalDungeon self)
        {
            // The dungeon resets at the theme's next step time.
            return self.GetNextStepTime();
        }

        #endregion

        #region 0.活动公共逻辑

        /// <summary>
        /// 每天重置
        /// </summary>
        public static void UpdateDaily(this ThemeContainer self)
        {
            // Daily rollover: each theme runs its private OnDaily, then week cards are paid once
            // for the role.
            foreach (Theme theme in self.Values)
            {
                theme.OnDaily();
            }

            //特殊属性结算
            self.Domain.BalanceWeekCard();
        }
        
        
        /// <summary>
        /// With the Conditional attribute, calls to this method are compiled only when UNITY_CLIENT
        /// is defined; elsewhere they are removed.
        /// </summary>
        [Conditional("UNITY_CLIENT")]
        private static void OnDailyClient(this Theme self)
        {
            switch (self)
            {
                case ThemeDailyCharged _:
                    self.ProgValue = 0;
                    self.ClearBonused();
                    break;
                case ThemeGiftDailyTask _:
                    self.ProgValue = 0;
                    self.ClearTaskBonused();
                    break;
                case ThemeTask _:
                    self.ResetDailyTask();
                    break;
                case CarnivalCard carnivalCard:
                    carnivalCard.ResetDaily();
                    break;
                case RallyRush rallyRush:
                    rallyRush.ResetDaily();
                    break;
                case YummyFlappy yummyFlappy:
                    yummyFlappy.ResetDaily();
                    break;
                case ValentineQuestion valentineQuestion:
                    valentineQuestion.ResetDaily();
                    break;
                case MidAutumnStack midAutumnStack:
                    midAutumnStack.ResetDaily();
                    break;
                case ThemeGroupTask themeGroupTask:
                    themeGroupTask.ResetDaily();
                    break;
                case YummySynthesis yummySynthesis:
                    yummySynthesis.ResetDaily();
                    break;
                case DodgeBall dodgeBall:
                    dodgeBall.ResetDaily();
                    break;
                case RedPacketRain redPacketRain:
                    // Red packet rain only zeroes its daily progress here.
                    redPacketRain.ProgValue = 0;
                    break;
                case BubbleDragon bubbleDragon:
                    bubbleDragon.ResetDaily();
                    break;
                case ThemeJumpMapGame jumpMapGame:
                    jumpMapGame.ResetDaily();
                    break;
                case ThemeMergeBigWatermelon mergeBigWatermelon:
                    mergeBigWatermelon.ResetDaily();
                    break;
                case PaperKite paperKite:
                    paperKite.ResetDaily();
                    break;
            }
        }

        private static void OnDaily(this Theme self)
        {
            switch (self)
            {
                case ThemeRegionSurvey s:
                    // Region survey upkeep runs only while the theme is open and the survey is not
                    // closed.
                    if (s.IsOpening() && !s.SurveyClosed)
                        EnsureRegionSurvey(s);
                    break;
                case ThemeMain _:
                    // Main themes push their active dates to the gift-pack component only while
                    // open.
                    if (self.IsOpening())
                        GiftPackComponentSystem.TryPushActiveDate(SingleComponent<GiftPackComponent>.Instance, self.Domain, self, self.ID, self.StartTime, self.EndTime, self.GetConfig().Duration);
                    break;
                case ThemeDailyCharged _:
                    break;
                case ThemeDaysCharged _:
                    // The day index in ProgValue2 advances only when the current day's target was
                    // met. Missed days keep the player on the same day's target.
                    if (self.IsFinish(self.ProgValue2))
                        self.ProgValue2++;
                    self.ProgValue = 0;
                    // Daily charge progress and the claim flag for entry 0 start fresh each day.
                    self.SetBonused(0, false);
                    break;
                case ThemeCharged _:
                    self.SetBonused(0, false);
                    break;
                case ThemeHeroDraw themeHeroDraw:
                    themeHeroDraw.OnDaily();
                    break;
                case ThemeWheel _:
                    self.ResetDaily();
                    break;
                case ThemeShop _:
                case ThemeGift _:
                    self.ResetDaily();
                    break;
                case ThemeDailyGift _:
                    // Daily gifts lose VIP and bought-VIP status each day before the shared reset.
                    self.IsVip = false;
                    self.IsBuyVip = false;
                    self.ResetDaily();
                    break;
                case ThemeHeroPlay heroPlay:
                    heroPlay.OnDaily();
                    break;
                case ThemeRank _:
                    self.ProgValue = 0;
                    break;
                case ThemeTohnoTower _:
                    self.ProgValue = 0;
                    self.ProgValue2 = 0;
                    break;
                case ThemeBoss theme:
                    // Boss battle uses and purchases refill daily; stage damage is kept until
                    // ResetStage.
                    theme.BattleUse = 0;
                    theme.BattleBuy = 0;
                    break;
                case MarketDraw _:
                {
                    foreach (var config in self.GetCategory().Values)
                    {
                        // Every exchange slot of the draw is reset to 0 for the new day.
                        MarketDraw.ExchangeFlag.Set(self, config.No, 0);
                    }

                    break;
                }
                case Rift _:
                    self.ResetDailyTask();
                    break;
                case IceSnowHouse iceSnowHouse:
                    iceSnowHouse.OnDaily();
                    break;
                case IceSnowVip iceSnowVip:
                    iceSnowVip.OnDaily();
                    break;
                case RedPacketRain _:
                    self.ProgValue = 0;
                    break;
                case BossRelayBattle relayBattle:
                    relayBattle.ResetDaily();
                    break;
                case ThemeLuckyCode themeLuckyCode:
                    themeLuckyCode.ResetDaily();
                    break;
                case ThemeNewSpringSign newSpringSign:
                    newSpringSign.ResetDaily();
                    break;
                case IceSnowWish iceSnowWish:
                    iceSnowWish.ResetDaily();
                    break;
                case SpringOutingWish springOutingWish:
                    springOutingWish.ResetDaily();
                    break;
            }
        }

        /// <summary>
        /// Zeroes the per-entry counters in ProgFragValue for configs marked Reset == 1. Entry 0 is
        /// skipped because it has no fragment counter.
        /// </summary>
        private static void ResetDaily(this Theme self)
        {
            Dictionary<int, ThemeConfig> configs = self.GetConfigs();
            if (configs != null)
            {
                foreach (var config in configs.Values)
                {
                    if (config.Reset != 1)
                        continue;

                    if (config.No == 0)
                        continue;

                    self.ProgFragValue.Set(self, config.No, 0);
                }
            }
        }


        /// <summary>
        /// 重置每日任务
        /// </summary>
        public static void ResetDailyTask(this Theme self)
        {
            // Resets only tasks with Reset == 1: their claim flag and their progress, wherever it
            // is stored.
            Dictionary<int, ThemeTaskConfig> tasks = self.GetTasks();
            if (tasks != null)
            {
                foreach (var config in tasks.Values)
                {
                    if (config.Reset != 1)
                        continue;

                    self.SetTaskBonused(config.Id, false);

                    ThemeTaskPoolConfig task = config.Task;
                    // Progress is cleared in the same place AddTaskProgress writes it: the DataKey
                    // int when present, otherwise the TaskProgValue slot under the task id.
                    if (!string.IsNullOrEmpty(task.DataKey))
                        self.SetInt(task.DataKey, 0);
                    else
                        Theme.TaskProgValue.Set(self, config.Id, 0);
                }
            }
        }

        /// <summary>
        /// 重置轮回任务
        /// </summary>
        private static void ResetStepTask(this Theme self)
        {
            // Clears the shared progress and the claim flags of every task in group 0, using the
            // group's id bounds.
            self.ProgValue = 0;
            (int first, int last) = self.GetTaskCategory().GetBounds(0);
            for (int i = first; i <= last; i++)
            {
                self.SetTaskBonused(i, false);
            }
        }

        /// <summary>
        /// 重置临时奖励分组任务
        /// </summary>
        private static void ResetDaily(this ThemeGroupTask self)
        {
            // Themes flagged NoResetGroupTask keep their task claims across days.
            if (self.NoResetGroupTask)
                return;
            self.ResetStepTask();
        }

        private static void ResetDaily(this RallyRush self)
        {
            // The stake returns to 6 and the day's bets and group-0 task claims are cleared.
            self.BetCoin = 6;
            self.ProgValue = 0;
            self.DailyTimes = 0;
            self.ClearBetting();
            (int first, int last) = self.GetTaskCategory().GetBounds(0);
            for (int i = first; i <= last; i++)
            {
                self.SetTaskBonused(i, false);
            }
        }

        private static void ResetDaily(this RallyMatch self)
        {
            // Clears rank value and challenge count, then the group-0 task claims.
            self.ProgValue2 = 0; //周排名
            self.ProgValue3 = 0; //本周挑战次数
            (int first, int last) = self.GetTaskCategory().GetBounds(0);
            for (int i = first; i <= last; i++)
            {
                self.SetTaskBonused(i, false);
            }
        }

        private static void ResetDaily(this CarnivalCard self)
        {
            // Daily attempts, purchases and score reset; collected-card counts restart, but total
            // counts are kept.
            self.BuyTimes = 0;
            self.JoinTimes = 0;
            self.DailyScore = 0;
            self.ClearDailyCardNum();
            (int first, int last) = self.GetTaskCategory().GetBounds(0);
            for (int i = first; i <= last; i++)
            {
                self.SetTaskBonused(i, false);
            }
        }

        private static void ResetDaily(this YummyFlappy self)
        {
            self.BuyTimes = 0;
            self.JoinTimes = 0;
            self.DailyScore = 0;
            (int first, int last) = self.GetTaskCategory().GetBounds(0);
            for (int i = first; i <= last; i++)
            {
                self.SetTaskBonused(i, false);
            }
        }
        
        private static void ResetStep(this CarnivalDungeon self)
        {
            // The finished step's level is kept in LastLevel before the level counter restarts at
            // 1.
            self.LastLevel = self.ProgValue2;
            self.ProgValue2 = 1;

            //上次最大伤害对应难度
            if (self.MaxDamage > 0)
            {
                ThemeConfigCategory category = self.GetCategory();
                // The category is cast to CarnivalDungeonConfigCategory, which must be this
                // theme's category. Difficulty moves by the degree mapped from last step's best
                // damage and is clamped to 0..9, so ProgValue 8 plus 3 gives 9.
                int degree = ((CarnivalDungeonConfigCategory) category).GetNextDegree(self.MaxDamage);
                self.ProgValue += degree;
                self.ProgValue = UnityEngine.Mathf.Clamp(self.ProgValue, 0, 9);
            }

            // Best damage and claims are cleared so the next step measures afresh.
            self.MaxDamage = 0;
            self.ClearBonused();
        }

        private static void ResetDaily(this DodgeBall self)
        {
            self.BuyTimes = 0;
            self.JoinTimes = 0;
            self.DailyScore = 0;
            (int first, int last) = self.GetTaskCategory().GetBounds(0);
            for (int i = first; i <= last; i++)
            {
                self.SetTaskBonused(i, false);
            }
        }

        public static void ResetDaily(this BossRelayBattle self)
        {
            self.JoinTimes = 0;
            self.BuyTimes = 0;
        }

        public static void ResetDaily(this ThemeLuckyCode self)
        {
            // The new day's progress is the profile's LastActive value; task claims and codes up
            // to the highest task id are cleared.
            self.ProgValue = self.Domain.Profile.LastActive;
            self.ClearTaskBonused();
            self.ClearCode(self.GetMaxTaskId());
        }

        private static void ResetDaily(this IceSnowDraw self)
        {
            self.ProgValue = 0;
            self.ProgValue2 = 0;
        }
        
        private static void ResetDaily(this HalloweenDraw self)
        {
            self.ProgValue = 0;
            self.ResetStepTask();
        }
        
        private static void ResetDaily(this SpringOutingDraw self)
        {
            self.ProgValue = 0;
            self.ProgValue2 = 0;
        }

        private static void ResetDaily(this ValentineQuestion self)
        {
            self.BuyTimes = 0;
            self.JoinTimes = 0;
            self.DailyScore = 0;
            self.ProgValue = 0;
            self.ProgValue2 = 0;
        }

        private static void ResetDaily(this ThemeNewSpringSign sign)
        {
            // IsAdd is cleared each day; an open theme with a connected player is signed for today
            // at once.
            sign.IsAdd = false;
            if (sign.IsOpening() && sign.Domain?.Player?.IsConnected == true)
            {
                sign.OnSign();
            }
        }

        public static void OnSign(this ThemeNewSpringSign sign)
        {
            int day = DateMgr.Game.GetDayStartTime();
            int dayStart = DateMgr.Game.GetDayStartTime(sign.StartTime);
            // Day index from the start day, both at day start. For example, a start day two days
            // before today gives index 2. A negative index, before start, is ignored.
            int index = (day - dayStart) / DateMgr.DayTime;
            if (index >= 0)
            {
                ThemeNewSpringSign.DailyValue.Set(sign, index, true);
            }
        }

        private static void ResetDaily(this PaperKite self)
        {
            self.BuyTimes = 0;
            self.JoinTimes = 0;
            self.DailyScore = 0;
            (int first, int last) = self.GetTaskCategory().GetBounds(0);
            for (int i = first; i <= last; i++)
            {
                self.SetTaskBonused(i, false);
            }
        }

        public static bool GetKuroshioJoyDailyValue(this ThemeKuroshioJoy self, int index)
        {
            return ThemeKuroshioJoy.DailyValue.Check(self, index);
        }

        public static bool GetKuroshioDailyValue(this ThemeKuroshio self, int index)
        {
            return ThemeKuroshio.DailyValue.Check(self, index);
        }
        #endregion

        #region 18.时空裂隙

        //获取当前层的进度
        public static int GetRiftStepLevel(this Rift self)
        {
            // The current floor is the larger of the step's configured start level and the
            // recorded progress.
            int stepStart = CommonConfig.RiftStartLevel[self.Step];
            stepStart = Math.Max(stepStart, self.ProgValue);
            return stepStart;
        }

        #endregion
        #region 19.酒馆赠礼

        public static bool CheckGiftInBattleTime(this Theme self)
        {
            long now = DateMgr.Game.Now;
            // The window closes 10800 before the next step starts.
            long end = self.GetNextStepTime() - 10800;
            return now < end;
        }

        #endregion

        #region 20. 神塔争霸赛

        public static bool CheckTowerCompetitionInTime(this Theme self)
        {
            long now = DateMgr.Game.Now;
            long end = self.GetNextStepTime() - 10800;
            return now < end;
        }

        public static bool CheckTowerCompetitionInNextTime(this Theme self)
        {
            long now = DateMgr.Game.Now;
            long nextEnd = self.GetNextStepTime();
            long showTime = nextEnd - 10800;
            // Shows the next round during the last 10800 before the step boundary, and only while
            // Step is below 2.
            return now >= showTime && now < nextEnd && self.Step < 2;
        }

        #endregion

        #region 21.嘉年华酒馆啵啵乐

        /// 挑战次数上限
        public static int GetMaxTimes(this YummyFlappy self)
        {
            return 3 + self.BuyTimes;
        }

        /// 参与时限
        public static long GetJoinLimitTime(this YummyFlappy self)
        {
            return self.EndTime - 10800;
        }

        #endregion

        #region 22.神塔之约

        public static bool CheckTohnoTowerUnlock(this Theme self, int no)
        {
            ThemeConfig config = self.GetConfig(no);
            if (config == null)
                return false;
            // Entry no unlocks Cond whole days after start. For example, Cond 3 unlocks at
            // StartTime + 3 * DayTime.
            return DateMgr.Game.Now - self.StartTime >= config.Cond * DateMgr.DayTime;
        }

        public static int GetTohnoTowerFlagValue(this Theme self, int no)
        {
            return ThemeTohnoTower.StarFlagValue.Get(self, no);
        }

        public static void SetTohnoTowerFlagValue(this Theme self, int no, int flagValue)
        {
            ThemeTohnoTower.StarFlagValue.Set(self, no, flagValue);
        }

        public static string CheckTohnoTowerSweep(this Theme self, int no)
        {
            // 检查是否拿到了所有星星
            int star = BitsHelper.GetBitsCount(self.GetTohnoTowerFlagValue(no));
            // A sweep needs at least three star bits set for the stage and fewer than 10 sweeps
            // used (ProgValue).
            if (star < 3)
                return "Theme_TohnoTower_NoFullStar";

            // 检查扫荡次数是否用完
            if (self.ProgValue >= 10)
                return "Theme_TohnoTower_NoCount";

            // 检查钻石是否足够
            int cost = CommonConfig.ThemeTohnoTowerCost[self.ProgValue];
            // The diamond cost is indexed by sweeps already used, so each sweep can cost more;
            // ProgValue below 10 keeps the index in range.
            if (!self.Domain.CheckDiamond(cost))
                return "NotEnough_Diamond";

            return null;
        }

        #endregion

        #region 23.圣诞嘉年乐——合成大西瓜

        /// 挑战次数上限
        public static int GetMaxTimes(this YummySynthesis self)
        {
            return 3 + self.BuyTimes;
        }
        
        private static int GetTaskProgValue(this YummySynthesis self, ThemeTaskConfig task, ThemeTaskPoolConfig config)
        {
            // Task pool ids map to this game's counters: attempts, today's three scores summed, or
            // lifetime scores summed.
            switch (config.Id)
            {
                case 60: return self.JoinTimes;
                case 61: return self.DailyScore1 + self.DailyScore2 + self.DailyScore3;
                case 62: return self.TotalScore1 + self.TotalScore2 + self.TotalScore3;
            }

            return 0;
        }

        /// 参与时限
        public static long GetJoinLimitTime(this YummySynthesis self)
        {
            return self.EndTime - 10800;
        }

        private static void ResetDaily(this YummySynthesis self)
        {
            self.BuyTimes = 0;
            self.JoinTimes = 0;
            self.DailyScore1 = 0;
            self.DailyScore2 = 0;
            self.DailyScore3 = 0;
            
            (int first, int last) = self.GetTaskCategory().GetBounds(0);
            for (int i = first; i <= last; i++)
            {
                self.SetTaskBonused(i, false);
            }
        }
        
        /// 检查是否可以领取
        public static bool CheckCanBonus(this YummySynthesis self, int id)
        {
            // A level is claimable once, when its group's best score reaches the config score.
            // Unknown ids and groups outside 1 to 3 are never claimable.
            if (self.IsBonused(id))
                return false;

            YummySynthesisLevelConfig config = YummySynthesisLevelConfigCategory.Instance.Get(id);
            if (config == null)
                return false;

            switch (config.Group)
            {
                case 1:
                    return self.MaxScore1 >= config.Score;
                case 2:
                    return self.MaxScore2 >= config.Score;
                case 3:
                    return self.MaxScore3 >= config.Score;
                default:
                    return false;
            }
        }

        #endregion

        #region 24.虚境战——BOSS来袭

        /// 挑战次数上限
        public static int GetMaxTimes(this ThemeBoss self)
        {
            // Three free battles plus bought ones.
            return 3 + self.BattleBuy;
        }
        
        /// 获取Boss链表活动第几天
        public static int GetPassDay(this ThemeBoss self, int now = 0)
        {
            if (now == 0)
                now = DateMgr.Game.Now;
            // Day numbering starts at 1 on the start day; passing now = 0 uses the current time.
            int day = DateMgr.Game.GetDaySpan(self.StartTime, now) + 1;
            return day;
        }
        
        public static void ResetStage(this ThemeBoss self)
        {
            // Clears boss progress and daily battle counters, then the group-0 task claims through
            // ResetStepTask.
            self.BossDamage = 0;
            self.BossStep = 0;
            self.BattleUse = 0;
            self.BattleBuy = 0;
            self.AccuDamage = 0;
            self.ResetStepTask();
        }

        #endregion

        #region 25.对战

        public static int GetMaxTimes(this AnniversaryGame self)
        {
            return 2;
        }
        
        public static int GetAnniversaryGameScore(long damage)
        {
            // Score is the floor of the square root of damage. For example, 10000 gives 100, and 0
            // or negative damage gives 0.
            if (damage <= 0)
                return 0;
            double value = Math.Pow(damage, 0.5d);
            return Math.Max(0, (int) Math.Floor(value));
        }
        
        /// 重置每回合数据
        public static void ResetRound(this AnniversaryGame self)
        {
            // Clears camp and stage for a new round, then every target reward configured for this
            // theme.
            self.Camp = 0;
            self.JoinStage = 0;
            self.RoundScore = 0;
            self.ResetStage();
            List<AnniversaryGameTargetConfig> bonuses = AnniversaryGameTargetConfigCategory.Instance.GetConfigs(self.ID);
            if (bonuses != null)
            {
                foreach (AnniversaryGameTargetConfig config in bonuses)
                {
                    self.SetBonused(config.No, false);
                }
            }
        }

        #endregion

        #region 25.魔龙出笼

        /// <summary>
        /// 获取魔龙出笼开启的BOSSID
        /// </summary>
        /// <returns>BOSSID,BOSSLEVEL</returns>
        public static (int, int) GetBossRiseBattleData(this BossRiseBattle self, int state)
        {
            // state is 1-based: state 2 reads the second boss id and level. A missing config gives
            // (0, 0).
            BossRiseBattleConfig config = BossRiseBattleConfigCategory.Instance.Get(self.ID);
            if (config != null)
                return (config.BossId[state - 1], config.BossLevel[state - 1]);
            return (0, 0);
        }

        #endregion

        #region 26.吉星糖果气球

        private static void ResetDaily(this BubbleDragon self)
        {
            self.BuyTimes = 0;
            self.JoinTimes = 0;
            self.DailyScore1 = 0;
            self.DailyScore2 = 0;
            self.DailyScore3 = 0;

            (int first, int last) = self.GetTaskCategory().GetBounds(0);
            for (int i = first; i <= last; i++)
            {
                self.SetTaskBonused(i, false);
            }
        }

        /// 挑战次数上限
        public static int GetMaxTimes(this BubbleDragon self)
        {
            return 3 + self.BuyTimes;
        }

        private static int GetTaskProgValue(this BubbleDragon self, ThemeTaskConfig task, ThemeTaskPoolConfig config)
        {
            switch (config.Id)
            {
                case 89: return self.JoinTimes;
                case 90: return self.DailyScore1 + self.DailyScore2 + self.DailyScore3;
                case 91: return self.TotalScore1 + self.TotalScore2 + self.TotalScore3;
            }

            return 0;
        }


        /// 参与时限
        public static long GetJoinLimitTime(this BubbleDragon self)
        {
            return self.EndTime - 10800;
        }

        /// 检查是否可以领取
        public static bool CheckCanBonus(this BubbleDragon self, int id)
        {
            if (self.IsBonused(id))
                return false;

            HalloweenBubbleLevelConfig config = HalloweenBubbleLevelConfigCategory.Instance.Get(id);
            if (config == null)
                return false;

            switch (config.Group)
            {
                case 1:
                    return self.MaxScore1 >= config.Score;
                case 2:
                    return self.MaxScore2 >= config.Score;
                case 3:
                    return self.MaxScore3 >= config.Score;
                default:
                    return false;
            }
        }

        #endregion

        #region 28.小丑卡车跳楼节

        /// <summary>
        /// 小丑卡车跳楼节
        /// </summary>
        /// <param name="self"></param>
        public static int GetMaxTimes(this BossRelayBattle self)
        {
            // Five free attempts plus bought ones, unlike the three used elsewhere.
            return 5 + self.BuyTimes;
        }

        /// <summary>
        /// 怪诞节,重逢之岛
        /// </summary>
        public static int GetMaxTimes(this ThemeJumpMapGame self)
        {
            return 3 + self.BuyTimes;
        }

        private static int GetTaskProgValue(this ThemeJumpMapGame self, ThemeTaskConfig task, ThemeTaskPoolConfig config)
        {
            switch (config.Id)
            {
                case 96: return self.JoinTimes;
                case 97: return self.DailyScore1 + self.DailyScore2 + self.DailyScore3;
                case 98: return self.TotalScore1 + self.TotalScore2 + self.TotalScore3;
            }

            return 0;
        }

        /// <summary>
        /// 参与时限
        /// </summary>
        public static long GetJoinLimitTime(this ThemeJumpMapGame self)
        {
            return self.EndTime - 10800;
        }

        private static void ResetDaily(this ThemeJumpMapGame self)
        {
            self.BuyTimes = 0;
            self.JoinTimes = 0;
            self.DailyScore1 = 0;
            self.DailyScore2 = 0;
            self.DailyScore3 = 0;

            (int first, int last) = self.GetTaskCategory().GetBounds(0);
            for (int i = first; i <= last; i++)
            {
                self.SetTaskBonused(i, false);
            }
        }

        /// <summary>
        /// 检查是否可以领取
        /// </summary>
        public static bool CheckCanBonus(this ThemeJumpMapGame self, int id)
        {
            if (self.IsBonused(id))
                return false;

            JumpMapGameLevelConfig config = JumpMapGameLevelConfigCategory.Instance.Get(id);
            if (config == null)
                return false;

            switch (config.Group)
            {
                case 1:
                    return self.MaxScore1 >= config.Score;
                case 2:
                    return self.MaxScore2 >= config.Score;
                case 3:
                    return self.MaxScore3 >= config.Score;
                default:
                    return false;
            }
        }

        #endregion

        #region 29.小丑卡车跳楼节

        /// <summary>
        /// 小丑卡车跳楼节
        /// </summary>
        public static int GetMaxTimes(this ThemeMergeBigWatermelon self)
        {
            return 3 + self.BuyTimes;
        }

        private static int GetTaskProgValue(this ThemeMergeBigWatermelon self, ThemeTaskConfig task, ThemeTaskPoolConfig config)
        {
            switch (config.Id)
            {
                case 118: return self.JoinTimes;
                case 119: return self.DailyScore1 + self.DailyScore2 + self.DailyScore3;
                case 120: return self.TotalScore1 + self.TotalScore2 + self.TotalScore3;
            }

            return 0;
        }

        /// <summary>
        /// 参与时限
        /// </summary>
        public static long GetJoinLimitTime(this ThemeMergeBigWatermelon self)
        {
            return self.EndTime - 10800;
        }

        private static void ResetDaily(this ThemeMergeBigWatermelon self)
        {
            self.BuyTimes = 0;
            self.JoinTimes = 0;
            self.DailyScore1 = 0;
            self.DailyScore2 = 0;
            self.DailyScore3 = 0;
            self.Seed = 0;
            self.RunLevel = 0;
            self.RunShakePropTimes = 0;
            self.RunBuoyancyPropTimes = 0;
            self.RunShakePropBuyTimes = 0;
            self.RunBuoyancyPropBuyTimes = 0;
            (int first, int last) = self.GetTaskCategory().GetBounds(0);
            for (int i = first; i <= last; i++)
            {
                self.SetTaskBonused(i, false);
            }
        }

        /// <summary>
        /// 检查是否可以领取
        /// </summary>
        public static bool CheckCanBonus(this ThemeMergeBigWatermelon self, int id)
        {
            if (self.IsBonused(id))
                return false;

            MergeBigWatermelonLevelConfig config = MergeBigWatermelonLevelConfigCategory.Instance.Get(id);
            if (config == null)
                return false;

            switch (config.Group)
            {
                case 1:
                    return self.MaxScore1 >= config.Score;
                case 2:
                    return self.MaxScore2 >= config.Score;
                case 3:
                    return self.MaxScore3 >= config.Score;
                default:
                    return false;
            }
        }

        #endregion

        #region 30. 周年庆七日签到

        public static bool CheckDailyReward(this ThemeNewSpringSign sign, int day)
        {
            // An unsigned day still counts as done when it lies before the role's creation day, so
            // players are not asked to sign days before they existed.
            bool result = ThemeNewSpringSign.DailyValue.Check(sign, day);
            if (!result)
            {
                // For example, a role created on day 3 gets true for days 0 to 2 even without a
                // sign.
                long time = sign.StartTime + day * DateMgr.DayTime;
                if (DateMgr.Game.GetDayStartTime(sign.Domain.CreateTime) > time)
                    return true;
            }

            return result;
        }

        public static bool CheckStepReward(this ThemeNewSpringSign sign, int day)
        {
            int count = 0;
            int max = sign.GetCategory().GetMaxNo(0);

            // Counts days 0 to max-1 that are signed, treated as signed, or whose reward (numbered
            // day + 1) was claimed. The step reward needs at least day such days.
            for (int i = 0; i < max; i++)
            {
                if (sign.CheckDailyReward(i) || sign.IsBonused(i + 1))
                    count++;
            }

            return count >= day;
        }

        #endregion

        #region 27.幸运密语

        public static bool CanJoin(this ThemeLuckyCode self)
        {
            // From server day 4, roles below 600000 power cannot join.
            if (self.Domain.Daily.ServerDay >= 4 && self.Domain.MaxPower < 600000)
                return false;

            return true;
        }

        #endregion

        #region 36.魔渊鏖战

        /// <summary>
        /// 开启
        /// </summary>
        /// <param name="voidClashBattle"></param>
        public static void StartVoidClash(this VoidClashBattle voidClashBattle)
        {
            // Without a rank handler for this theme the start aborts with only an error log.
            IThemeRankHandler handler = SingleComponent<ThemeComponent>.Instance.GetRankHandler(voidClashBattle.ID);
            if (handler == null)
            {
                Log.Error($"玩家：{voidClashBattle.Domain.Guid}：魔渊鏖战/{voidClashBattle.ID}初始化失败：{DateMgr.Game.NowFormat}");
                return;
            }

            // The stage stored on the handler is the theme's current stage and drives boss
            // selection and team restore.
            Theme_VoidClashBattle context = handler as Theme_VoidClashBattle;
            voidClashBattle.ShareProgValue = context.Stage;

            int itemId = voidClashBattle.GetConfig().GetItem();
            // Leftover void-clash items are dropped at each start, matching OnStop.
            if (voidClashBattle.Domain.GetItemNum(itemId) > 0)
                voidClashBattle.Domain.DropItem(itemId, "魔渊鏖战");

            // The three void-clash teams are created only when missing, so a restart keeps
            // existing layouts.
            if (!voidClashBattle.Domain.ExistTeam(TeamType.VoidClashRecommend))
                voidClashBattle.Domain.Teams.Create((int) TeamType.VoidClashRecommend);
            if (!voidClashBattle.Domain.ExistTeam(TeamType.VoidClashRecommendEx))
                voidClashBattle.Domain.Teams.Create((int) TeamType.VoidClashRecommendEx);
            if (!voidClashBattle.Domain.ExistTeam(TeamType.VoidClashAuto))
                voidClashBattle.Domain.Teams.Create((int) TeamType.VoidClashAuto);

            // Levels are encoded as storey * 100 + wave; 100 means storey 1, wave 0, for each of
            // the three lanes.
            voidClashBattle.NewLevel1 = 100;
            voidClashBattle.NewLevel2 = 100;
            voidClashBattle.NewLevel3 = 100;

            voidClashBattle.NewScore1 = 0;
            voidClashBattle.NewScore2 = 0;
            voidClashBattle.NewScore3 = 0;

            voidClashBattle.MaxScore = 0;

            // 300 is the sum of three starting levels, the floor GetVoidClashMaxLevel compares
            // against.
            voidClashBattle.MaxLevel = 300;

            voidClashBattle.Recommend = new List<int>();
            voidClashBattle.RecommendEx = new List<int>();
            voidClashBattle.Failure = new List<int>();
            voidClashBattle.AutoLevel = new List<int>();

            // The default level comes from the highest config id. The loop below replaces it with
            // the first config, in iteration order, whose Id reaches the role's tower level.
            int level = VoidClashBattleLevelConfigCategory.Instance
                .Get(VoidClashBattleLevelConfigCategory.Instance.MaxId).Level;

            foreach (var item in VoidClashBattleLevelConfigCategory.Instance.Values)
            {
                if (voidClashBattle.Domain.Profile.TowerLevel <= item.Id)
                {
                    level = item.Level;
                    break;
                }
            }

            for (int i = 1; i <= 9; i++)
            {
                int rec = voidClashBattle.Domain.GetRecord(RecordType.VoidClash, voidClashBattle.GetVoidClashBossId(i));
                // Each boss's recommended level is half its record. A record of 0 or 1 halves to
                // 0, so (level - 1) / 2 is used instead, but only when that reaches 120; for
                // example, level 301 gives 150.
                if (rec == 0 || rec / 2 == 0)
                {
                    int def = (level - 1) / 2;
                    voidClashBattle.Recommend.Add(def >= 120 ? def : 0);
                }
                else
                {
                    voidClashBattle.Recommend.Add(rec / 2);
                }

                // The extra recommend list starts as a copy, failures start at 0 and auto levels
                // at 50 for all nine bosses.
                voidClashBattle.RecommendEx.Add(voidClashBattle.Recommend[i - 1]);
                voidClashBattle.Failure.Add(0);
                voidClashBattle.AutoLevel.Add(50);
            }

            // Each list is assigned to itself so the property setters run again after the lists
            // were filled in place.
            voidClashBattle.Recommend = voidClashBattle.Recommend;
            voidClashBattle.RecommendEx = voidClashBattle.RecommendEx;
            voidClashBattle.Failure = voidClashBattle.Failure;
            voidClashBattle.AutoLevel = voidClashBattle.AutoLevel;
            
            // 恢复该天存储的布阵队伍
            voidClashBattle.RestoreVoidClashTeams(context.Stage);
        }

        /// <summary>
        /// 保存魔渊鏖战当天布阵队伍（以bossId为键保存）
        /// </summary>
        /// <param name="battle">魔渊鏖战活动</param>
        public static void SaveVoidClashTeams(this VoidClashBattle battle)
        {
            if (battle == null || !battle.IsOpening())
                return;

            IThemeRankHandler handler = SingleComponent<ThemeComponent>.Instance.GetRankHandler(battle.ID);
            if (handler == null)
                return;

            Theme_VoidClashBattle context = handler as Theme_VoidClashBattle;
            // Stages 0 and 4 have no bosses to fight, so nothing is saved.
            if (context.Stage == 0 || context.Stage == 4) // 没有开启或已完成，不保存
                return;

            Role role = battle.Domain;
            Player player = role?.Player;
            if (player?.Profile == null)
                return;

            // 获取该玩家的活动数据
            DData vcTeam = player.Profile.VoidClashTeam;
            // The layout store is created on first save and written back to the profile at the
            // end.
            if (vcTeam == null)
            {
                vcTeam = new DData();
            }

            // 保存每个boss的布阵
            for (int wave = 1; wave <= 3; wave++)
            {
                int bossId = battle.GetVoidClashBossId(context.Stage, wave);
                if (bossId > 0)
                {
                    // Waves 1 to 3 map to consecutive team types starting at VoidClashBoss.
                    TeamType teamType = TeamType.VoidClashBoss + wave - 1;
                    TeamEns team = role.GetTeam(teamType);
                    if (team != null)
                    {
                        DData teamData = new DData();
                        // 保存阵型信息
                        teamData.SetInt("Shape", team.Shape);
                        // 保存布阵的单位和槽位（只保存IID和Slot，用于恢复）
                        List<DData> slotInfos = new List<DData>();
                        List<DData> slotInfosSource = team.GetSlotInfos();
                        if (slotInfosSource != null)
                        {
                            foreach (var info in slotInfosSource)
                            {
                                // Only unit id and slot are kept, enough for RestoreVoidClashTeams
                                // to put units back.
                                slotInfos.Add(new DData("IID", info.QueryLong("IID"), "Slot", info.QueryInt("Slot")));
                            }
                        }

                        teamData.Set("SlotInfos", slotInfos);

                        // 以bossId为键保存
                        vcTeam.Set(bossId.ToString(), teamData);
                    }
                }
            }

            player.Profile.VoidClashTeam = vcTeam;
        }

        /// <summary>
        /// 恢复魔渊鏖战当天布阵
        /// </summary>
        /// <param name="battle">魔渊鏖战活动</param>
        /// <param name="stage">当前阶段</param>
        public static void RestoreVoidClashTeams(this VoidClashBattle battle, int stage)
        {
            if (battle == null || !battle.IsOpening())
                return;

            // 没有开启或已完成，不恢复
            if (stage == 0 || stage == 4)
                return;

            Role role = battle.Domain;
            Player player = role?.Player;
            DData vcTeam = player?.Profile?.VoidClashTeam;
            // Nothing is restored without a profile or saved data.
            if (vcTeam == null || vcTeam.Count <= 0)
                return;

            // 恢复每个boss的布阵
            for (int wave = 1; wave <= 3; wave++)
            {
                int bossId = battle.GetVoidClashBossId(stage, wave);
                if (bossId <= 0)
                    continue;

                DData teamData = vcTeam.QueryData(bossId.ToString());
                if (teamData == null || teamData.Count <= 0)
                    continue;

                TeamType teamType = TeamType.VoidClashBoss + wave - 1;
                TeamEns team = role.GetTeam(teamType);
                if (team == null)
                    continue;

                // 先清空当前布阵
                List<int> currentSlots = new List<int>(team.IID2Slot.Values);
                // Slots are copied to a list first because UnitDown changes IID2Slot during the
                // loop.
                for (int i = 0; i < currentSlots.Count; i++)
                {
                    team.UnitDown(currentSlots[i]);
                }

                // 恢复阵型
                team.SetShape(teamData.QueryInt("Shape"));

                // 恢复每个槽位的单位
                List<DData> slotInfos = teamData.QueryDataList("SlotInfos");
                if (slotInfos != null)
                {
                    // 按槽位排序（确保正确的顺序）
                    slotInfos.Sort((a, b) => a.QueryInt("Slot").CompareTo(b.QueryInt("Slot")));

                    // Entries are applied in ascending slot order. Missing units or non-positive
                    // ids and slots are skipped, so a dismissed hero just leaves a gap.
                    foreach (var info in slotInfos)
                    {
                        long iid = info.QueryLong("IID");
                        int slot = info.QueryInt("Slot");

                        if (iid > 0 && slot > 0)
                        {
                            UnitEns unit = player.GetUnit(iid);
                            if (unit != null)
                            {
                                team.UnitUp(slot, unit);
                            }
                        }
                    }
                }
            }
        }

        public static int GetVoidClashBossId(this VoidClashBattle battle, int state, int index)
        {
            if (index == 0 || state == 0)
                return 0;

            VoidClashBattleConfig config = VoidClashBattleConfigCategory.Instance.Get(battle.ID);
            // Bosses are laid out three per stage. For example, state 2, index 3 reads BossId[5].
            if (config != null)
                return config.BossId[(state - 1) * 3 + index - 1];
            return 0;
        }

        public static int GetVoidClashBossId(this VoidClashBattle battle, int index)
        {
            VoidClashBattleConfig config = VoidClashBattleConfigCategory.Instance.Get(battle.ID);
            // The single-index form reads BossId[index - 1] directly. StartVoidClash uses it for
            // positions 1 to 9.
            if (config != null)
                return config.BossId[index - 1];
            return 0;
        }

        public static (int, int) GetVoidClashNewLevel(this VoidClashBattle battle, int index)
        {
            (int, int) newLevel = (0, 0);
            switch (index)
            {
                case 1:
                    // Decodes the stored level: 203 gives storey 2, wave 3.
                    newLevel = (battle.NewLevel1 / 100, battle.NewLevel1 % 100);
                    break;
                case 2:
                    newLevel = (battle.NewLevel2 / 100, battle.NewLevel2 % 100);
                    break;
                case 3:
                    newLevel = (battle.NewLevel3 / 100, battle.NewLevel3 % 100);
                    break;
            }

            return newLevel;
        }

        public static (int, int) GetVoidClashNewBattleLevel(this VoidClashBattle battle, int state, int index)
        {
            (int, int) newLevel = GetVoidClashNewLevel(battle, index);
            // rec is the flat boss position for this stage and lane, the same formula as
            // GetVoidClashBossId.
            int rec = (state - 1) * 3 + index - 1;
            // An untouched lane (level 1.0 and no score) is shown at the recommended level when
            // that is higher than 1.
            if (newLevel.Item1 == 1 && newLevel.Item2 == 0 && GetVoidClashNewScore(battle, index) == 0 &&
                battle.Recommend[rec] > newLevel.Item1)
            {
                return (battle.Recommend[rec], 0);
            }

            return newLevel;
        }

        public static void AddVoidClashNewLevel(this VoidClashBattle battle, int index, int wave, int storey)
        {
            // Clearing wave 5 moves to the next storey at wave 0; otherwise the wave is recorded.
            // For example, storey 2, wave 5 gives 300 and storey 2, wave 3 gives 203.
            switch (index)
            {
                case 1:
                {
                    if (wave == 5)
                        battle.NewLevel1 = (storey + 1) * 100;
                    else
                        battle.NewLevel1 = storey * 100 + wave;
                    break;
                }
                case 2:
                {
                    if (wave == 5)
                        battle.NewLevel2 = (storey + 1) * 100;
                    else
                        battle.NewLevel2 = storey * 100 + wave;
                    break;
                }
                case 3:
                {
                    if (wave == 5)
                        battle.NewLevel3 = (storey + 1) * 100;
                    else
                        battle.NewLevel3 = storey * 100 + wave;
                    break;
                }
            }
        }

        public static int GetVoidClashNewScore(this VoidClashBattle battle, int index)
        {
            switch (index)
            {
                case 1:
                    return battle.NewScore1;
                case 2:
                    return battle.NewScore2;
                case 3:
                    return battle.NewScore3;
                default:
                    return 0;
            }
        }

        public static int GetVoidClashNewScore(this VoidClashBattle battle)
        {
            // Total of the three lanes' current scores.
            return battle.NewScore1 + battle.NewScore2 + battle.NewScore3;
        }

        public static bool SetVoidClashNewScore(this VoidClashBattle battle, int index, int score)
        {
            switch (index)
            {
                case 1:
                    battle.NewScore1 = score;
                    // Returns true only when the new three-lane total beats the stored best, which
                    // is then updated. Any other index changes nothing.
                    if (battle.MaxScore < battle.NewScore1 + battle.NewScore2 + battle.NewScore3)
                    {
                        battle.MaxScore = battle.NewScore1 + battle.NewScore2 + battle.NewScore3;
                        return true;
                    }

                    break;
                case 2:
                    battle.NewScore2 = score;
                    if (battle.MaxScore < battle.NewScore1 + battle.NewScore2 + battle.NewScore3)
                    {
                        battle.MaxScore = battle.NewScore1 + battle.NewScore2 + battle.NewScore3;
                        return true;
                    }

                    break;
                case 3:
                    battle.NewScore3 = score;
                    if (battle.MaxScore < battle.NewScore1 + battle.NewScore2 + battle.NewScore3)
                    {
                        battle.MaxScore = battle.NewScore1 + battle.NewScore2 + battle.NewScore3;
                        return true;
                    }

                    break;
            }

            return false;
        }

        public static (int, int) GetVoidClashMaxLevel(this VoidClashBattle battle)
        {
            (int, int) maxLevel = (0, 0);
            int levelSum = battle.NewLevel1 + battle.NewLevel2 + battle.NewLevel3;
            // The encoded levels are summed and decoded the same way. For example, 203 + 105 + 104
            // = 412 gives (4, 12). The stored MaxLevel is used when the sum does not exceed it.
            if (levelSum > battle.MaxLevel)
            {
                maxLevel = (levelSum / 100, levelSum % 100);
            }
            else
            {
                maxLevel = (battle.MaxLevel / 100, battle.MaxLevel % 100);
            }

            return maxLevel;
        }

        public static int GetVoidClashMaxScore(this VoidClashBattle battle)
        {
            // The larger of the current total and the stored best.
            int score = battle.NewScore1 + battle.NewScore2 + battle.NewScore3;
            if (battle.MaxScore <= score)
                return score;
            return battle.MaxScore;
        }

        public static List<ThemeConfig> GetVoidClashShops(this VoidClashBattle battle, int index)
        {
            List<ThemeConfig> list = new List<ThemeConfig>();
            // Copies the shop entries of group index into a new list; a missing group gives an
            // empty list.
            Dictionary<int, ThemeConfig> config = battle.GetCategory().GetConfigs(index);
            if (config != null)
            {
                foreach (var item in config.Values)
                {
                    list.Add(item);
                }
            }

            return list;
        }
        
        public static string VoidClashCheckShop(this VoidClashBattle theme, Role role, int no, int num, int rank = 0)
        {
            if (theme == null || !theme.IsOpening())
                return "Activity_Expired";

            ThemeConfig config = theme.GetCategory().Get(no);
            // Zero quantity or a locked entry returns an empty string, not null, so callers
            // checking for null see it as an error value.
            if (num <= 0 || !config.IsUnlock(role, theme))
                return string.Empty;

            if (!config.IsNoLimit())
            {
                // Entries with a limit reject a sold-out item and a purchase that would exceed
                // Cond. For example, sold 8, Cond 10, buying 3 gives ShopLimit.
                int sell = theme.GetQuantity(no);
                if (sell >= config.Cond)
                    return "Activity_Shopout";
                if (sell + num > config.Cond)
                    return "Activity_ShopLimit";
            }

            //特殊处理
            int buyLimit = config.QueryInt("BuyLimet");
            // BuyLimet 1 requires a known rank no worse than BuyLimetValue; 2 requires holding at
            // least BuyLimetValue of item 1336.
            if (buyLimit == 1) //排名限制
            {
                if (rank == 0)
                    return "Data_Error";

                if (rank > config.QueryInt("BuyLimetValue"))
                    return "Data_Error";
            }
            else if (buyLimit == 2)//道具数量限制
            {
                if (role.GetItemNum(1336) < config.QueryInt("BuyLimetValue"))
                    return "Draw_NotEnough_RaceToken";
            }

            string error = null;
            int[] costItems = config.CostItems;
            int[] costNums = config.CostNums;
            // Every cost item is checked at its unit cost times the quantity; the first shortage
            // is returned.
            for (int i = 0; i < costItems.Length; i++)
            {
                error = role.CheckCostX(costItems[i], costNums[i] * num);
                if (error != null)
                    return error;
            }

            // Finally checks the role can receive the rewards; null means the purchase may
            // proceed.
            return role.CheckBonus(config.GetFinalBonusInfos());
        }

        public static int GetTaskProgValue(this VoidClashBattle self, int task)
        {
            switch (task)
            {
                // Task 108 counts attempts; task 109 uses the higher of the best level sum and the
                // current lane sum.
                case 108: return self.JoinTimes;
                case 109:
                    int levelSum = self.NewLevel1 + self.NewLevel2 + self.NewLevel3;
                    if (self.MaxLevel <= levelSum)
                        return levelSum;
                    return self.MaxLevel;
            }

            return 0;
        }

        public static (int, int) GetScoreTaskProg(this VoidClashBattle self)
        {
            int value = self.GetTaskProgValue(109);
            // The level sum is decoded against the 300 start. For example, 412 gives storeys
            // gained 4 - 3 = 1 and 12 waves.
            return (value / 100 - 3, value % 100);
        }

        public static string CheckVoidClashRule(this TeamEns teamEns, bool isUp)
        {
            int index = 0;
            // Team index strings map the three boss teams to lanes 1 to 3; any other team is not
            // restricted.
            if (teamEns.Index == TeamConfig.GetTeam(TeamType.VoidClashBoss).ToString())
            {
                index = 1;
            }
            else if (teamEns.Index == TeamConfig.GetTeam(TeamType.VoidClashBoss2).ToString())
            {
                index = 2;
            }
            else if (teamEns.Index == TeamConfig.GetTeam(TeamType.VoidClashBoss3).ToString())
            {
                index = 3;
            }

            if (index == 0)
                return null;

            VoidClashBattle battle = teamEns.Domain.GetVoidClash();
            if (battle == null || !battle.IsOpening())
                return null;

            // A lane that already has a score is locked; isUp picks which error key is reported.
            if (battle.GetVoidClashNewScore(index) > 0)
            {
                if (!isUp)
                    return "VoidClash_Unit";
                else
                    return "VoidClash_UnitEx";
            }

            return null;
        }

        /// <summary>
        /// 获取魔渊鏖战任务的完成值
        /// </summary>
        /// <param name="self"></param>
        /// <param name="config">任务配置</param>
        /// <returns>任务完成条件值</returns>
        public static int GetVoidClashTaskCond(this VoidClashBattle self, ThemeTaskConfig config)
        {
            // Averages the three extra-recommended levels of the task's group, whose bosses sit at
            // positions (Group - 1) * 3 to + 2.
            int recommend = (self.RecommendEx[(config.Group - 1) * 3] + self.RecommendEx[(config.Group - 1) * 3 + 1] +
                             self.RecommendEx[(config.Group - 1) * 3 + 2]) / 3;
            // Below 120 the configured Cond is used unchanged.
            if (recommend < 120)
                return config.Cond;
            int minSum = recommend / 2;
            float sumHalf = recommend * 1.25f - minSum;
            int add = (int) (sumHalf / 12 * 3);
            // Worked example: average 200 gives minSum 100, sumHalf 150, add (int)(150 / 12 * 3) =
            // 37. SubId 1 gives 300 - 37 = 263 and SubId 3 gives 337; a non-positive result falls
            // back to Cond.
            int value = minSum * 3 + (config.QueryInt("SubId") - 2) * add;
            if (value <= 0)
                return config.Cond;
            return value;
        }

        public static int GetVoidClashAutoLevel(this VoidClashBattle self, int index)
        {
            // Lanes are 1-based; index 1 reads AutoLevel[0].
            return self.AutoLevel[index - 1];
        }

        /// <summary>
        /// 魔渊鏖战当前是否处于禁止挑战的时间
        /// </summary>
        /// <param name="time">指定时间（为0表示当前时间）</param>
        /// <returns></returns>
        public static bool IsVoidClashBattleForbiddenTime(int time = 0)
        {
            if (time <= 0)
                time = DateMgr.Game.Now;
            int start = DateMgr.Game.GetDayStartTime(time);
            // Challenges are forbidden during the first 6 * 3600 after the day starts; time 0
            // means now.
            return time >= start && time < start + 6 * 3600;
        }

        #endregion

        #region 1.主题活动-英杰远征

        private static void OnDaily(this ThemeHeroPlay self)
        {
            ThemesConfig config = self.GetConfig();
            int itemId = config.GetCostItem();
            if (itemId > 0)
            {
                int num = self.Domain.GetItemNum(itemId);
                // The cost item is topped up to 5 each day. For example, holding 2 grants 3;
                // holding 5 or more grants nothing.
                if (num < 5)
                    self.Domain.AddItem(itemId, 5 - num, config.Name, 1);
            }
        }
        
        public static bool IsChapterUnlock(this ThemeHeroPlay self, int chapter)
        {
            ThemeChapterConfigCategory category = self.GetConfig().GetCategory2<ThemeChapterConfigCategory>();
            // A chapter with a positive unlock delay opens that long after StartTime; no delay
            // means it is open at once.
            int unlock = category.GetUnlockDelay(chapter);
            if (unlock > 0)
            {
                if (DateMgr.Game.Now < self.StartTime + unlock)
                    return false;
            }

            return true;
        }
        
        /// <summary>
        /// 获取掉落几率
        /// </summary>
        /// <returns></returns>
        public static int GetDropItemProp(this ThemeHeroPlay self)
        {
            int prop = 0;
            TeamEns teamEns = self.Domain.GetTeam(TeamType.ThemeMonster);
            if (teamEns != null)
            {
                Dictionary<int, ThemeHeroDropConfig> configs = ThemeHeroDropConfigCategory.Instance.GetGroups(self);
                if (configs != null)
                {
                    foreach (int iid in teamEns.ID2Unit.Keys)
                    {
                        // Drop chance adds the weight of each monster unit id that has a drop
                        // config and is capped at 100.
                        if (configs.TryGetValue(iid, out ThemeHeroDropConfig config))
                        {
                            prop += config.Weight;
                        }
                    }
                }
            }
            
            return Math.Min(prop, 100);
        }

        #endregion

        #region 1.主题活动-决斗仿真器

        private static void OnDaily(this ThemeHeroDraw self)
        {
            // Days holds the local day of the last refresh; 0 means no refresh yet, and then only
            // the counters below are reset.
            int days = self.Days;
            if (days > 0)
            {
                int day = DateMgr.Game.GetLocalDay();
                int daySpan = day - days;
                if (daySpan > 0)
                {
                    // Catch-up for a gap. For example, Days 10 and today 13 give span 3: VIP gets
                    // +30, yesterday's unused share of 20 goes to LeftDrawTimes, and the other 2
                    // missed days add 40. LeftDrawTimes never exceeds 140.
                    self.Days = day;

                    //VIP奖励次数
                    if (self.IsVip)
                        self.VipDrawTimes += 10 * daySpan;
                    //昨日未抽取结算
                    int add = 20 - self.DailyDrawTimes;
                    if (add > 0)
                        self.LeftDrawTimes = Math.Min(add + self.LeftDrawTimes, 140);
                    //错过天数结算,减去今天
                    daySpan--;
                    if (daySpan > 0)
                        self.LeftDrawTimes = Math.Min(self.LeftDrawTimes + daySpan * 20, 140);
                }
            }

            // Today's counters reset after the catch-up, which reads yesterday's DailyDrawTimes
            // first.
            self.DailyDrawTimes = 0;
            self.FreeDraw = false;
            self.ResetDaily();
        }

        public static int GetLeftDrawTimes(this ThemeHeroDraw self)
        {
            // Wish draw 3 has no draw-count allowance.
            if (self is ThemeWishDraw3)
                return 0;
            // Remaining draws are the carried-over count, the VIP count and what is left of
            // today's 20.
            int times = self.LeftDrawTimes + self.VipDrawTimes;
            times += 20 - self.DailyDrawTimes;
            return times;
        }

        public static int GetVipBonusDrawTimes(this ThemeHeroDraw self)
        {
            // Ten VIP draws per local day since the start, counting the start day. For example,
            // day offset 2 gives 30; before start it gives 0.
            int day = DateMgr.Game.GetLocalDay() - DateMgr.Game.GetLocalDay(self.StartTime);
            if (day >= 0)
            {
                return (day + 1) * 10;
            }

            return 0;
        }

        #endregion

        #region 30 跳跳球

        /// <summary>
        /// 挑战次数上限
        /// </summary>
        public static int GetMaxTimes(this DodgeBall self)
        {
            return 3 + self.BuyTimes;
        }

        /// <summary>
        /// 参与时限
        /// </summary>
        public static long GetJoinLimitTime(this DodgeBall self)
        {
            return self.EndTime - 10800;
        }

        private static int GetTaskProgValue(this DodgeBall self, ThemeTaskConfig task, ThemeTaskPoolConfig config)
        {
            switch (config.Id)
            {
                case 74: return self.JoinTimes;
                case 75: return self.DailyScore;
                case 76: return self.TotalScore;
            }

            return 0;
        }

        #endregion

        #region 8.大西瓜许愿池

        public static bool CheckBonusLock(this IceSnowWish self, int id)
        {
            // Only the two wish config types carry HasLock; any other entry is never locked.
            bool hasLock = self.GetCategory().Get(id) switch {
                IceSnowWishConfig config => config.HasLock,
                HalloweenWishConfig config => config.HasLock,
                _ => false
            };

            if (!hasLock)
                return false;

            // A lock entry is locked until it has been selected.
            return !BitsHelper.CheckBit(self.SelectBonus, id);
        }

        public static bool CheckBonusSelect(this IceSnowWish self, int id)
        {
            return BitsHelper.CheckBit(self.SelectBonus, id);
        }

        public static void SetBonusSelect(this IceSnowWish self, int id, bool flag)
        {
            int value = self.SelectBonus;
            BitsHelper.SetBit(ref value, id, flag);
            self.SelectBonus = value;
        }

        public static int GetSelectBonusCount(this IceSnowWish self)
        {
            // One selection per day, or two once daily activity reaches 100.
            return 1 + (self.Domain.Daily.Active >= 100 ? 1 : 0);
        }

        public static int GetSelectedCount(this IceSnowWish self)
        {
            int count = 0;
            foreach (KeyValuePair<int, ThemeConfig> pair in self.GetConfigs())
            {
                // Counts selected entries that are not lock entries, so locked picks do not use up
                // the daily allowance.
                int result = pair.Value switch {
                    IceSnowWishConfig config => !config.HasLock && BitsHelper.CheckBit(self.SelectBonus, pair.Key) ? 1 : 0,
                    HalloweenWishConfig config => !config.HasLock && BitsHelper.CheckBit(self.SelectBonus, pair.Key) ? 1 : 0,
                    _ => 0
                };
                count += result;
            }

            return count;
        }

        private static void ResetDaily(this IceSnowWish self)
        {
            // Selections clear each day.
            self.SelectBonus = 0;
        }

        #endregion

        #region 9.大西瓜密语之窗

        public static void ClearDiamondTasskProg(this IceSnowHouse self, int id)
        {
            Theme.TaskProgValue.Set(self, id, 0);
        }

        public static (int, int) GetRandomTask(this IceSnowHouse self, int id)
        {
            int result = 0;
            List<int> tasks = new List<int>();
            // Collects the three current slot task ids and finds which slot holds id; the last
            // matching slot wins and 0 means none.
            for (int i = 1; i <= 3; i++)
            {
                int tid = IceSnowHouse.DiamondTaskFlag.Get(self, i);
                tasks.Add(tid);

                if (tid == id)
                {
                    result = i;
                }
            }

            List<ThemeTaskConfig> configs = self.GetTaskCategory().GetTasks(0);
            // Tasks already in a slot get weight 0, so the pick is a task not currently shown.
            ThemeTaskConfig config = RandomX.I.Select(configs, (v, w) => tasks.Contains(v.Id) ? 0 : 1);
            return (result, config.Id);
        }

        private static void OnDaily(this IceSnowHouse self)
        {
            // Slots are cleared, then refilled one by one; each pick sees the slots filled before
            // it, giving three distinct tasks.
            IceSnowHouse.DiamondTaskFlag.Clear(self, 3);
            for (int i = 1; i <= 3; i++)
            {
                IceSnowHouse.DiamondTaskFlag.Set(self, i, self.GetRandomTask(0).Item2);
            }

            self.ResetDailyTask();
            // Daily task progress and every task claim reset along with the new slots.
            self.ClearTaskBonused();
        }

        private static void OnDaily(this IceSnowVip self)
        {
            ThemeConfigCategory configCategory = self.GetConfig()?.GetCategory2<ThemeConfigCategory>();
            if (configCategory != null)
            {
                // Each day adds one more first-bonus amount of the global row to the VIP progress
                // started in OnStart.
                ThemeConfig config = configCategory.GetConfig(0, 0);
                self.ProgValue += config.GetFirstBonus().Amount;
            }
        }


        #endregion

        #region 10.探索频道

        /// <summary>
        /// 获取神秘奖励
        /// </summary>
        /// <param name="unlockKind">探索玩法</param>
        /// <param name="count">计算数量</param>
        public static BonusInfos GetSurpriseBonus(this IceSnowSurprise self, int unlockKind, int count)
        {
            BonusInfos result = BonusInfos.Create();

            // A missing category or game config gives an empty bonus.
            IceSnowSurpriseConfig config = self.GetCategory() is IceSnowSurpriseConfigCategory category
                ? category.GetGameConfig(unlockKind)
                : null;
            if (config == null)
                return result;

            int num = 0;
            // Each of count tries hits with Rate percent chance. For example, count 10 at Rate 30
            // gives about 3 hits.
            for (int i = 0; i < count; i++)
            {
                if (RandomX.I.Next(100) < config.Rate)
                {
                    num++;
                }
            }

            if (num > 0)
            {
                IceSnowSurprisePropConfigCategory pc = self.GetConfig().GetCategory2<IceSnowSurprisePropConfigCategory>();
                List<ThemeDrawPropConfig> configs = pc.GetConfigs(config.No);
                List<int> weights = pc.GetWeights(config.No);
                // The hits are spread over the prop list by weight. Keys are indices into configs,
                // so item amounts are multiplied by how often each index was chosen.
                Dictionary<int, int> multis = RandomX.I.SelectMulti(weights, num);
                foreach (var pair in multis)
                {
                    ThemeDrawPropConfig item = configs[pair.Key];
                    result.AddToClass(item.ItemId, pair.Value * item.Num);
                }
            }

            return result;
        }

        /// <summary>
        /// 获取神秘奖励
        /// </summary>
        /// <param name="unlockKind">探索玩法</param>
        /// <param name="count">计算数量</param>
        public static BonusInfos GetSurpriseBonus(this SpringOutingSurprise self, int unlockKind, int count)
        {
            BonusInfos result = BonusInfos.Create();
            // Same algorithm as the IceSnowSurprise version, with the spring-outing config types.
            SpringOutingSurpriseConfig config = self.GetCategory() is SpringOutingSurpriseConfigCategory category
                ? category.GetGameConfig(unlockKind)
                : null;
            if (config == null)
                return result;

            int num = 0;
            for (int i = 0; i < count; i++)
            {
                if (RandomX.I.Next(100) < config.Rate)
                {
                    num++;
                }
            }

            if (num > 0)
            {
                SpringOutingSurprisePropConfigCategory pc = self.GetConfig().GetCategory2<SpringOutingSurprisePropConfigCategory>();
                List<ThemeDrawPropConfig> configs = pc.GetConfigs(config.No);
                List<int> weights = pc.GetWeights(config.No);
                Dictionary<int, int> multis = RandomX.I.SelectMulti(weights, num);
                foreach (var pair in multis)
                {
                    ThemeDrawPropConfig item = configs[pair.Key];
                    result.AddToClass(item.ItemId, pair.Value * item.Num);
                }
            }

            return result;
        }

        #endregion

        #region 10.春游抽卡许愿屋——星辰许愿池

        public static bool CheckBonusLock(this SpringOutingWish self, int id)
        {
            ThemeConfig config = self.GetCategory().Get(id);
            // Locked only when the entry is a spring wish config with HasLock and has not been
            // selected.
            return config is SpringOutingWishConfig wishConfig && wishConfig.HasLock && !BitsHelper.CheckBit(self.SelectBonus, id);
        }

        public static bool CheckBonusSelect(this SpringOutingWish self, int id)
        {
            return BitsHelper.CheckBit(self.SelectBonus, id);
        }

        public static void SetBonusSelect(this SpringOutingWish self, int id, bool flag)
        {
            int value = self.SelectBonus;
            BitsHelper.SetBit(ref value, id, flag);
            self.SelectBonus = value;
        }

        public static int GetSelectBonusCount(this SpringOutingWish self)
        {
            return 1 + (self.Domain.Daily.Active >= 100 ? 1 : 0);
        }

        public static int GetSelectedCount(this SpringOutingWish self)
        {
            int count = 0;
            foreach (KeyValuePair<int, ThemeConfig> pair in self.GetConfigs())
            {
                if (pair.Value is SpringOutingWishConfig wishConfig)
                {
                    count += !wishConfig.HasLock && BitsHelper.CheckBit(self.SelectBonus, pair.Key) ? 1 : 0;
                }
            }

            return count;
        }

        private static void ResetDaily(this SpringOutingWish self)
        {
            self.SelectBonus = 0;
        }

        #endregion

        #region 11.新纸鸢寄思

        public static int GetMaxTimes(this PaperKite self)
        {
            return 3 + self.BuyTimes;
        }

        public static long GetJoinLimitTime(this PaperKite self)
        {
            return self.EndTime - 10800;
        }

        private static int GetTaskProgValue(this PaperKite self, ThemeTaskConfig task, ThemeTaskPoolConfig config)
        {
            switch (config.Id)
            {
                case 104: return self.JoinTimes;
                case 105: return self.DailyScore;
                case 106: return self.TotalScore;
            }

            return 0;
        }

        #endregion

        #region 5.酒桌RUSH

        /// <summary>
        /// 是否已下注
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool HasBetCoin(this RallyRush self)
        {
            // A bet exists when either stake is positive.
            return self.BetCoin + self.SeniorBetCoin > 0;
        }

        /// <summary>
        /// 总下注赌金
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetTotalBetCoin(this RallyRush self)
        {
            return self.BetCoin + self.SeniorBetCoin;
        }

        /// <summary>
        /// 设置押注
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetBetting(this RallyRush self, int round, int value)
        {
            RallyRush.Bettings.Set(self, round, value);
        }

        /// <summary>
        /// 获取押注
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetBetting(this RallyRush self, int round)
        {
            return RallyRush.Bettings.Get(self, round);
        }

        /// <summary>
        /// 获取总押注数
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetTotalBetting(this RallyRush self)
        {
            // Counts rounds 1 to 30 with a non-zero bet.
            return RallyRush.Bettings.GetNonZeroCount(self, 30);
        }

        /// <summary>
        /// 清除押注
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ClearBetting(this RallyRush self)
        {
            RallyRush.Bettings.Clear(self, 30);
        }

        #endregion

        #region 12.酒桌RUSH擂台赛

        /// <summary>
        /// 获取活动得星数
        /// </summary>
        public static int GetMatchRoundStar(this RallyMatch self, int round)
        {
            int star = 0;
            // Stars of a round are the arena values of ranks 1 to 7 added together.
            for (int rank = 1; rank <= 7; rank++)
            {
                star += self.GetArena(round, rank);
            }

            return star;
        }

        /// <summary>
        /// 增加虚弱值
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddWeaken(this RallyMatch self, int round, int rank, int amount = 1)
        {
            int key = GetArenaKey(round, rank);
            // Weaken counters share the round * 100 + rank key with the arena values.
            RallyMatch.Weaken.Add(self, key, amount);
        }

        /// <summary>
        /// 获取虚弱值
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetWeaken(this RallyMatch self, int round, int rank)
        {
            int key = GetArenaKey(round, rank);
            return RallyMatch.Weaken.Get(self, key);
        }

        /// <summary>
        /// 清除虚弱值
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ClearWeaken(this RallyMatch self, int rank)
        {
            // Clears the Weaken store up to the chapter table's MaxId.
            RallyMatch.Weaken.Clear(self, RallyMatchChapterConfigCategory.Instance.MaxId);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetArenaKey(int round, int rank)
        {
            // Round 3, rank 5 gives key 305; ranks must stay below 100 to keep keys distinct.
            return round * 100 + rank;
        }

        /// <summary>
        /// 设置擂台赛
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetArena(this RallyMatch self, int round, int rank, int value)
        {
            // Only an improvement is stored, so SetArena keeps the best result per round and rank.
            int key = GetArena(self, round, rank);
            if (value > key)
            {
                key = GetArenaKey(round, rank);
                RallyMatch.Arena.Set(self, key, value);
            }
        }

        /// <summary>
        /// 获取擂台赛
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetArena(this RallyMatch self, int round, int rank)
        {
            int key = GetArenaKey(round, rank);
            return RallyMatch.Arena.Get(self, key);
        }

        /// <summary>
        /// 获取挑战价格
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetChallengeCost(this RallyMatch self)
        {
            // Challenge cost is indexed by attempts so far; past the end of the table the last
            // price is used.
            if (self.JoinTimes >= CommonConfig.RallyMatchCost.Length)
                return CommonConfig.RallyMatchCost[CommonConfig.RallyMatchCost.Length - 1];
            return CommonConfig.RallyMatchCost[self.JoinTimes];
        }

        /// <summary>
        /// 获取使用虚弱价格
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetWeakenCost(this RallyMatch self, int amount = 0)
        {
            // amount 0 reads the count stored under wt; the price table is clamped to its last
            // entry like the challenge cost.
            if (amount == 0)
                amount = self.GetInt("wt");
            if (amount >= CommonConfig.RallyMatchCard.Length)
                return CommonConfig.RallyMatchCard[CommonConfig.RallyMatchCard.Length - 1];
            return CommonConfig.RallyMatchCard[amount];
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CheckRoundUnlock(this RallyMatch self, int round)
        {
            // A round opens when the previous round's stars reach the config's Star and Day whole
            // days have passed since start.
            int star = self.GetMatchRoundStar(round - 1);
            ThemeConfigCategory category = self.GetConfig().GetCategory();
            RallyMatchConfig config = (RallyMatchConfig) category.Get(round);
            bool isTime = DateMgr.Game.Now >= self.StartTime + config.Day * DateMgr.DayTime;
            return isTime && config.Star <= star;
        }

        /// <summary>
        /// 是否跨服
        /// </summary>
        public static bool IsCrossMatch(this RallyMatch self)
        {
            // Every match type except RallySingleMatch counts as cross-server.
            return !(self is RallySingleMatch);
        }
        #endregion

        #region 12.区域调查

        public static RegionSurveyRewardSnapshot CalculateRegionSurveyReward(
            int[] itemIds,
            long[] baseAmounts,
            int[] heroBonuses,
            int shapeBonus,
            int clueBonus)
        {
            // Fixes the two numeric parameters at 1000 and 20000 and the rounding mode for every
            // survey reward calculation.
            return RegionSurveyRewardSnapshot.Calculate(
                itemIds,
                baseAmounts,
                heroBonuses,
                shapeBonus,
                clueBonus,
                1000,
                20000,
                RegionSurveyRoundMode.UseRoundConfiguration);
        }

        public static int GetRegionSurveyDay()
        {
            // The survey day is the current day's start time.
            return DateMgr.Game.GetDayStartTime();
        }

        public static int GetRegionSurveyRefreshPrice(this ThemeRegionSurvey survey, int today)
        {
            // The refresh price for today comes from the survey's refresh record, with 3 and the
            // configured price table as arguments.
            return survey.GetSurveyRefresh(today).GetPrice(
                3,
                CommonConfig.RegionSurveyRefreshPrices);
        }

        public static RegionSurveyTaskData[] GetRegionSurveyClosingTasks(this ThemeRegionSurvey survey, long now)
        {
            // now must be positive; a closed survey has nothing to settle.
            if (now <= 0)
                throw new ArgumentOutOfRangeException(nameof(now));
            if (survey.SurveyClosed)
                return Array.Empty<RegionSurveyTaskData>();
            // Tasks are judged at the survey end when it has passed, so late calls do not settle
            // time after the end.
            var cutoff = survey.EndTime > 0 ? Math.Min(now, survey.EndTime) : now;
            var result = new List<RegionSurveyTaskData>();
            foreach (var task in survey.GetSurveyTasks())
            {
                if (task.GetState(cutoff) == RegionSurveyTaskState.Ready)
                    result.Add(task);
            }
            return result.ToArray();
        }

        public static int[] BuildRegionSurveyPayout(RegionSurveyTaskData[] tasks, long cutoff)
        {
            // Sums rewards of ready tasks per item id. For example, tasks giving {5:10, 7:2} and
            // {5:3} produce [5, 13, 7, 2].
            if (tasks == null)
                throw new ArgumentNullException(nameof(tasks));
            if (cutoff <= 0)
                throw new ArgumentOutOfRangeException(nameof(cutoff));
            // SortedDictionary keeps output ordered by item id, so the same tasks always give the
            // same array.
            var totals = new SortedDictionary<int, long>();
            var instances = new HashSet<long>();
            foreach (var task in tasks)
            {
                // Null tasks, missing rewards, tasks not ready at cutoff, or a repeated instance
                // id reject the whole batch before anything is paid.
                if (task == null || task.Reward == null || task.GetState(cutoff) != RegionSurveyTaskState.Ready ||
                    !instances.Add(task.InstanceId))
                    throw new ArgumentException("调查结算任务必须已完成未领且实例不重复。", nameof(tasks));
                var itemIds = task.Reward.ItemIds;
                var amounts = task.Reward.FinalAmounts;
                for (var i = 0; i < itemIds.Length; i++)
                {
                    totals.TryGetValue(itemIds[i], out var total);
                    // checked turns a sum past long range into an OverflowException instead of
                    // wrapping.
                    totals[itemIds[i]] = checked(total + amounts[i]);
                }
            }
            var result = new int[totals.Count * 2];
            var index = 0;
            foreach (var item in totals)
            {
                result[index++] = item.Key;
                // The final cast to int is also checked, so a per-item total above int range
                // throws.
                result[index++] = checked((int)item.Value);
            }
            return result;
        }

        public static int SelectRegionSurveyWeightedIndex(int[] weights, long ticket)
        {
            // Weights must be non-negative with a positive checked total, and the ticket must lie
            // in [0, total).
            if (weights == null || weights.Length == 0)
                throw new ArgumentException("区域调查任务池不能为空。", nameof(weights));
            long total = 0;
            foreach (var weight in weights)
            {
                if (weight < 0)
                    throw new ArgumentOutOfRangeException(nameof(weights));
                total = checked(total + weight);
            }
            if (total == 0 || ticket < 0 || ticket >= total)
                throw new ArgumentOutOfRangeException(nameof(ticket), "随机票据必须落在有效总权重内。");
            // Walks the ranges. Weights {3, 0, 5} with ticket 4: 4 is not below 3, so it becomes
            // 1; 1 is not below 0; 1 is below 5, so index 2. Zero-weight entries are never chosen.
            for (var i = 0; i < weights.Length; i++)
            {
                if (ticket < weights[i])
                    return i;
                ticket -= weights[i];
            }
            // Reached only if the checks above were bypassed.
            throw new InvalidOperationException("区域调查权重抽样失败。");
        }

        public static ThemeRegionSurveyAreaConfig[] GetSurveyAreas(this ThemeRegionSurvey survey)
        {
            var areas = ThemeRegionSurveyAreaConfigCategory.Instance.Values
                .Where(x => x.Group == survey.ID)
                .OrderBy(x => x.Order)
                .ToArray();
            // The survey requires exactly six areas for this theme with distinct Order values;
            // anything else throws.
            if (areas.Length != 6 ||
                areas.Select(x => x.Order).Distinct().Count() != areas.Length)
                throw new InvalidOperationException("区域调查必须配置六个顺序唯一的区域。");
            return areas;
        }

        public static RegionSurveyTaskData GenerateSurveyTask(
            this ThemeRegionSurvey survey,
            int region,
            long instance,
            int day)
        {
            // Single throws unless exactly one configured area has this region id.
            var area = survey.GetSurveyAreas().Single(x => x.Id == region);
            var tasks = ThemeRegionSurveyTaskConfigCategory.Instance.Values
                .Where(x => x.Pool == area.TaskPool)
                .OrderBy(x => x.Id)
                .ToArray();
            var total = 0;
            foreach (var task in tasks)
            {
                // Every task in the pool must have a non-negative weight, star 1 to 5, duration
                // 3600, a known clue, and matching non-empty item and amount arrays.
                if (task.Weight < 0 || task.Star < 1 || task.Star > 5 ||
                    task.Duration != 3600 ||
                    ThemeRegionSurveyClueConfigCategory.Instance.Get(task.ClueId) == null ||
                    task.ItemIds == null || task.Amounts == null ||
                    task.ItemIds.Length == 0 || task.ItemIds.Length != task.Amounts.Length)
                    throw new InvalidOperationException("区域调查任务配置不完整。");
                for (var i = 0; i < task.ItemIds.Length; i++)
                {
                    // Every reward item must exist and have a positive amount.
                    if (ItemConfigCategory.Instance.Get(task.ItemIds[i]) == null ||
                        task.Amounts[i] <= 0)
                        throw new InvalidOperationException("区域调查奖励配置无效。");
                }
                total = checked(total + task.Weight);
            }
            if (total <= 0)
                throw new InvalidOperationException("区域调查任务池为空。");
            // The ticket comes from RandomX.I.Next(total) and is mapped back to a task through the
            // weighted walk above.
            var selected = tasks[SelectRegionSurveyWeightedIndex(
                tasks.Select(x => x.Weight).ToArray(),
                RandomX.I.Next(total))];
            return RegionSurveyTaskData.CreateReady(region, instance, selected.Id, selected.ClueId, selected.Star, day);
        }

        public static RegionSurveyRewardSnapshot PreviewRegionSurvey(
            this Role role,
            ThemeRegionSurvey survey,
            RegionSurveyTaskData task,
            long[] heroes,
            int shape,
            bool allowIncomplete = false)
        {
            // The task must be the one currently stored for its region; a stale or foreign
            // instance is rejected.
            if (survey == null || survey.SurveyClosed ||
                task == null || survey.GetSurveyTask(task.RegionId)?.InstanceId != task.InstanceId)
                throw new InvalidOperationException("区域调查任务不属于当前活动。");
            // Previews may leave hero slots as 0. Other rules still apply: four slots,
            // non-negative ids, no hero twice, and shape not negative.
            if (allowIncomplete)
            {
                // 未派遣时只把空槽视为零战力，其余校验与正式派遣一致。
                if (heroes == null || heroes.Length != 4 || shape < 0 ||
                    heroes.Any(x => x < 0) ||
                    heroes.Where(x => x > 0).Distinct().Count() != heroes.Count(x => x > 0))
                    throw new ArgumentException("区域调查预览阵容无效。", nameof(heroes));
            }
            else RegionSurveyTaskData.ValidateFormation(heroes, shape);
            var clue = ThemeRegionSurveyClueConfigCategory.Instance.Get(task.ClueConfigId);
            var config = ThemeRegionSurveyTaskConfigCategory.Instance.Get(task.TaskConfigId);
            if (clue == null || config == null)
                throw new InvalidOperationException("区域调查配置缺失。");
            var heroBonuses = new int[heroes.Length];
            var matched = 0;
            for (var i = 0; i < heroes.Length; i++)
            {
                // Empty preview slots add no growth bonus and cannot match the clue.
                if (allowIncomplete && heroes[i] == 0) continue;
                var hero = role.GetUnit(heroes[i]);
                // A hero already sent by this survey cannot be reused.
                if (hero == null || !hero.IsHero() ||
                    survey.IsSurveyHeroAssigned(heroes[i]))
                    throw new InvalidOperationException("英雄不存在或已被本活动派遣。");
                var unit = hero.Config();
                heroBonuses[i] = GetSurveyGrowthBonus((int)RegionSurveyBonusTarget.Hero, (int)unit.GetUnitQuality(), hero.Quality, hero.LevelStep);
                // Clue types test job, unit quality, hero quality, race or exact unit id; an
                // unknown type throws.
                var hit = clue.CondType switch {
                    1 => (int)unit.UnitJob == clue.CondValue,
                    2 => (int)unit.GetUnitQuality() >= clue.CondValue,
                    3 => hero.Quality >= clue.CondValue,
                    4 => (int)unit.UnitRace == clue.CondValue,
                    5 => hero.UnitId == clue.CondValue,
                    _ => throw new InvalidOperationException("区域调查线索类型无效。")
                };
                if (hit) matched++;
            }
            var shapeBonus = 0;
            // Shape 0 means no shape and no shape bonus.
            if (shape > 0)
            {
                var shapeEns = role.ShapeContainer.Get(shape);
                if (shapeEns == null || survey.IsSurveyShapeAssigned(shape))
                    throw new InvalidOperationException("形态未解锁或已被本活动派遣。");
                shapeBonus = GetSurveyGrowthBonus((int)RegionSurveyBonusTarget.Formation, 0, shapeEns.Star, 0);
            }
            // The clue bonus applies only when enough heroes match; otherwise 0 is passed.
            return CalculateRegionSurveyReward(
                config.ItemIds, config.Amounts, heroBonuses, shapeBonus,
                matched >= clue.NeedCount ? clue.BonusPercent : 0);
        }

        private static int GetSurveyGrowthBonus(int target, int quality, int star, int tier)
        {
            var configs = ThemeRegionSurveyBonusConfigCategory.Instance.Values
                .Where(x => x.TargetType == target &&
                            (x.Quality == 0 || x.Quality == quality) &&
                            star >= x.StarMin && star <= x.StarMax &&
                            tier >= x.TierMin && tier <= x.TierMax)
                .ToArray();
            // Exactly one bonus row must match the target, quality (0 means any), star and tier
            // ranges; none or several throw.
            if (configs.Length != 1 || configs[0].BonusPercent < 0)
                throw new InvalidOperationException("区域调查养成加成未配置或重叠。");
            return configs[0].BonusPercent;
        }

        #endregion

        #region 13.情人节夜之星诗会

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetQuestionValue(this ValentineQuestion self, int index, int card)
        {
            ValentineQuestion.QuestionValue.Set(self, index, card);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetQuestionValue(this ValentineQuestion self, int index)
        {
            return ValentineQuestion.QuestionValue.Get(self, index);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetQuestionFinish(this ValentineQuestion self, int index)
        {
            ValentineQuestion.QuestionFlag.Set(self, index, true);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsQuestionFinish(this ValentineQuestion self, int index)
        {
            return ValentineQuestion.QuestionFlag.Check(self, index);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetQuestionTotalFinish(this ValentineQuestion self, int num)
        {
            return ValentineQuestion.QuestionFlag.TotalTrue(self, num);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsTimeout(this ValentineQuestion self)
        {
            // Same strict deadline test as the card game.
            return self.OverTime < DateMgr.Game.Now;
        }

        public static bool IsMatch(this ValentineQuestion self, int lhs, int rhs)
        {
            // Positions are 1-based; two positions match when they hold the same question value.
            if (lhs <= 0 || rhs <= 0)
                return false;

            return self.GetQuestionValue(lhs) == self.GetQuestionValue(rhs);
        }


        public static int GetMaxTimes(this ValentineQuestion self)
        {
            // One free attempt plus bought ones.
            return 1 + self.BuyTimes;
        }

        public static long GetJoinLimitTime(this ValentineQuestion self)
        {
            return self.EndTime - 10800;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetRandomList(this ValentineQuestion self, int index, int random)
        {
            ValentineQuestion.RandomList.Set(self, index, random);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetRandomList(this ValentineQuestion self, int index)
        {
            return ValentineQuestion.RandomList.Get(self, index);
        }

        #endregion

        #region 14.中秋计数的快乐大轮盘

        private static DData GetWheelLuckData(this ThemeWheel self)
        {
            // Creates the luck store on first use and keeps it on the theme.
            return self.LuckData ?? (self.LuckData = new DData());
        }

        private static DData GetWheelBigRewardData(this ThemeWheel self)
        {
            return self.BigRewardData ?? (self.BigRewardData = new DData());
        }

        public static int GetWheelLuck(this ThemeWheel self, int type)
        {
            if (type <= 0)
                return 0;
            // Type 0 or below never has luck; a missing store reads as 0.
            return self.LuckData?.QueryInt(type.ToString()) ?? 0;
        }

        public static void SetWheelLuck(this ThemeWheel self, int type, int value)
        {
            if (type <= 0)
                return;

            self.GetWheelLuckData().SetInt(type.ToString(), value);
            // Reassigning the property runs its setter after the store was changed in place.
            self.LuckData = self.LuckData;
        }

        public static int AddWheelLuck(this ThemeWheel self, int type, int value = 1, int max = 0)
        {
            int result = self.GetWheelLuck(type) + value;
            // A positive max caps the new value. For example, luck 9, +2, max 10 stores 10.
            if (max > 0)
                result = Math.Min(result, max);
            self.SetWheelLuck(type, result);
            return result;
        }

        public static int GetBigRewardTimes(this ThemeWheel self, int drawId)
        {
            if (drawId <= 0)
                return 0;
            return self.BigRewardData?.QueryInt(drawId.ToString()) ?? 0;
        }

        public static int AddBigRewardTimes(this ThemeWheel self, int drawId, int value = 1)
        {
            int result = self.GetBigRewardTimes(drawId) + value;
            self.GetWheelBigRewardData().SetInt(drawId.ToString(), result);
            // Same self-assignment as SetWheelLuck, after counting one more big-reward hit.
            self.BigRewardData = self.BigRewardData;
            return result;
        }

        public static ThemeWheelDrawConfig GetSelectedRewardConfig(this ThemeWheel self)
        {
            if (self.SelectedRewardId <= 0)
                return null;
            return ThemeWheelDrawConfigCategory.Instance.Get(self.SelectedRewardId);
        }

        public static ThemeConfig GetSelectedWheelConfig(this ThemeWheel self)
        {
            ThemeWheelDrawConfig drawConfig = self.GetSelectedRewardConfig();
            if (drawConfig == null)
                return null;
            return self.GetWheelConfigCategory()?.GetConfig(drawConfig.Group, 0);
        }

        public static int GetBigRewardLimit(this ThemeWheel self, int drawId)
        {
            ThemeWheelDrawConfig drawConfig = ThemeWheelDrawConfigCategory.Instance.Get(drawId);
            if (drawConfig == null)
                return 0;
            // The big-reward limit is Cond2 of the draw group's main config; a missing config
            // gives 0, meaning no limit.
            return self.GetWheelConfigCategory()?.GetConfig(drawConfig.Group, 0)?.Cond2 ?? 0;
        }

        public static bool IsBigRewardLimited(this ThemeWheel self, int drawId)
        {
            int limit = self.GetBigRewardLimit(drawId);
            // Limited only when a positive limit exists and the count has reached it.
            return limit > 0 && self.GetBigRewardTimes(drawId) >= limit;
        }

        public static bool HasSelectableBigReward(this ThemeWheel self)
        {
            Dictionary<int, ThemeConfig> configs = self.GetWheelConfigCategory()?.GetConfigs(self);
            if (configs == null)
                return false;

            foreach (var pair in configs)
            {
                List<ThemeWheelDrawConfig> rewards = ThemeWheelDrawConfigCategory.Instance.GetBigRewards(pair.Key);
                if (rewards == null)
                    continue;
                foreach (ThemeWheelDrawConfig reward in rewards)
                {
                    // True as soon as any big reward in any group is still below its limit.
                    if (!self.IsBigRewardLimited(reward.Id))
                        return true;
                }
            }

            return false;
        }

        public static ThemeConfigCategory GetWheelConfigCategory(this ThemeWheel self)
        {
            return self.GetConfig().GetCategory2<ThemeConfigCategory>();
        }

        public static ThemeWheelDrawConfigCategory GetWheelDrawConfigCategory(this ThemeWheel self)
        {
            return self.GetConfig().GetCategory3<ThemeWheelDrawConfigCategory>();
        }
        #endregion
        #region 0.活动公共逻辑

        /// <summary>
        /// 获取活动进度
        /// </summary>
        public static int GetProgress(this Theme self, int no)
        {
            // Train themes measure progress by the amount of their config item held, not by
            // ProgValue.
            if (self is ThemeTrain)
            {
                ThemesConfig config = self.GetConfig();
                return self.Domain.GetItemNum(config.GetItem());
            }

            return self.ProgValue;
        }

        /// <summary>
        /// 活动条件是否达成
        /// </summary>
        public static bool IsFinish(this Theme self, int no)
        {
            switch (self)
            {
                case ThemeHeroGrade _:
                    // Hero grade compares qualities with the quality ordering instead of plain
                    // integers.
                    return self.GetProgress(no).IsQualityGreaterOrEqual(self.GetCondition(no));
                case ThemeDaysCharged daysCharged:
                    // Day entries after the current day index are unfinished. The current day
                    // needs ProgValue to reach its condition, and earlier days are finished.
                    if (no >= daysCharged.ProgValue2)
                        return daysCharged.ProgValue2 == no && daysCharged.ProgValue >= daysCharged.GetCondition(no);
                    return true;
                case ThemeWishDraw3 wishDraw3:
                    return wishDraw3.ProgValue3 >= no;
                case ThemeDisplay themeDisplay:
                    // Display entries are finished when the flag named by the entry's Cond is set.
                    ThemeConfig config = themeDisplay.GetConfig()?.GetCategory()?.GetConfig(no, 0);
                    if (config == null)
                        return false;
                    return ThemeDisplay.FinishFlag.Check(themeDisplay, config.Cond);
                case ThemeWelcomeBackSign sign:
                    return ThemeWelcomeBackSign.LogInFlag.Check(sign, no);
                case ThemeLevelVip themeLevelVip:
                    // Level-VIP numbers pack group and offset (see GetLevelVipNo); the offset
                    // selects the config whose Cond is compared.
                    int group = themeLevelVip.GetVipGroup(no);
                    int vipNo = themeLevelVip.GetVipNo(no);
                    Dictionary<int, ThemeConfig> configs =
                        themeLevelVip.GetConfig().GetCategory2<ThemeConfigCategory>().GetConfigs(group);
                    configs.TryGetValue(vipNo, out ThemeConfig themeConfig);
                    return self.GetProgress(no) >= themeConfig.Cond;
                default:
                    // Default: progress against Cond; a missing config gives int.MaxValue, so it
                    // never finishes.
                    return self.GetProgress(no) >= self.GetCondition(no);
            }
        }

        /// <summary>
        /// 获取已完成数量
        /// </summary>
        public static int GetQuantity(this Theme self, int no)
        {
            // Units bought or completed for sub-entry no.
            return self.ProgFragValue.Get(self, no);
        }

        /// <summary>
        /// 获取活动购买商城上限
        /// </summary>
        public static int GetShopLimit(this Theme self, int no)
        {
            // Mixed themes keep the shop limit in Cond2.
            if (self is ThemeMixed)
                return self.GetCondition2(no);

            return self.GetCondition(no);
        }

        /// <summary>
        /// 额外数据检查
        /// </summary>
        /// <param name="self"></param>
        /// <returns>returns error</returns>
        public static string CheckShopLimitExt(this Theme self, int no)
        {
            switch (self)
            {
                case ThemeShopLevel _:
                {
                    // A shop-level entry needs Cond2 not above the first unclaimed task. When all
                    // are claimed, MaxId + 1 is used, so every level is allowed.
                    int cond2 = self.GetCondition2(no);
                    int first = self.FirstUnBonusTask();
                    int value = first;
                    if (first == -1)
                        value = self.GetTaskCategory().MaxId + 1;

                    if (cond2 > value)
                        return "Activity_ShopLevel";
                    break;
                }

                case ThemeWelcomeBackBase theme:
                    // Welcome-back purchases are allowed only during the active period.
                    if (!theme.IsInStartupState())
                        return "Activity_Expired";
                    break;
            }

            return null;
        }

        public static bool IsSellout(this Theme self, int no)
        {
            // Sell-once shops count an entry as sold out once its bonus flag is set.
            if (self.IsSellOnce())
                return Theme.BonusFlag.Check(self, no);

            int limit = self.GetShopLimit(no);
            // A limit of -1 means unlimited.
            if (limit == -1)
                return false;

            return self.ProgFragValue.Get(self, no) >= limit;
        }

        public static bool IsSellOnce(this Theme self)
        {
            return self is IShopSaleOnce;
        }

        public static bool IsSelloutWithBonus(this Theme self, int no)
        {
            if (self.IsSellout(no))
                return true;

            var bonusInfos = self.GetBonusInfos(no);
            foreach (var bonusInfo in bonusInfos)
            {
                UnitDressConfig config = UnitDressConfigCategory.Instance.Get(bonusInfo.ClassId);
                if (config == null)
                    continue;
                // Also sold out when any rewarded item is a dress the profile already owns.
                if (self.Domain.Profile.GetHaveDress(config.SaveKey))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 没有参加
        /// </summary>
        public static bool DidNotJoin(this Theme self)
        {
            int max = self.GetMaxNo();
            // Any claimed entry counts as joining; mixed themes also count any purchase progress.
            if (Theme.BonusFlag.TotalTrue(self, max) > 0)
                return false;
            if (self is ThemeMixed themeMixed)
                return themeMixed.ProgFragValue.IsEmpty(themeMixed, max);
            return true;
        }

        /// <summary>
        /// 是否已领取
        /// </summary>
        public static bool IsBonused(this Theme self, int no)
        {
            return Theme.BonusFlag.Check(self, no);
        }

        /// <summary>
        /// 是否领取全部
        /// </summary>
        public static bool IsAllBonused(this Theme self)
        {
            int max = self.GetMaxNo();
            // All claimed when the number of set flags from 1 to the max number reaches it.
            return Theme.BonusFlag.TotalTrue(self, max) >= max;
        }

        public static int GetLoopsType(this Theme self)
        {
            if (self is ThemeFavorPass || self is ThemeHeroGrade)
                return self.ProgValue2;

            int loops = self.Loops;
            // Loop type cycles through MaxLoops. For example, Loops 5 with MaxLoops 3 gives 2;
            // Loops 0 gives 0. Favor-pass and hero-grade themes use ProgValue2 instead.
            if (loops != 0)
                return loops % self.GetCategory().MaxLoops;
            return 0;
        }

        public static long GetStepTime(this Theme self)
        {
            ThemesConfig config = self.GetConfig();
            return config.GetStepTime(self);
        }

        /// <summary>
        /// 获取下一个开始时间，以当前时间为起始运算
        /// </summary>
        [SuppressMessage("ReSharper", "UseIndexFromEndExpression")]
        public static long GetNextStepTime(this Theme self)
        {
            ThemesConfig config = self.GetConfig();
            return config.GetNextStepTime(self);
        }

        public static string GetUnfinishError(this Theme self, int no)
        {
            return "Activity_NotFinish";
        }

        public static string GetRepeatChargeError(this Theme self)
        {
            return "Activity_Sellout";
        }

        public static void SetFreeBonused(this Theme self, int no, bool flag = true)
        {
            Theme.FreeBonusFlag.Set(self, no, flag);
        }

        public static bool IsFreeBonused(this Theme self, int no)
        {
            return Theme.FreeBonusFlag.Check(self, no);
        }

        public static int FirstUnBonusFree(this Theme self, int maxNo = -1)
        {
            if (maxNo == -1)
                maxNo = self.GetMaxNo();
            // The first unset free flag from 1. A result above maxNo means everything is claimed
            // and becomes -1.
            int result = Theme.FreeBonusFlag.FirstFalse(self, maxNo, 1);
            if (maxNo >= result)
                return result;
            return -1;
        }

        /// <summary>
        /// 设置领取
        /// </summary>
        public static void SetBonused(this Theme self, int no, bool flag = true)
        {
            Theme.BonusFlag.Set(self, no, flag);
        }

        /// <summary>
        /// vip奖励设置
        /// </summary>
        /// <param name="self"></param>
        /// <param name="no"></param>
        /// <param name="flag"></param>
        public static void SetVipBonused(this Theme self, int no, bool flag = true)
        {
            Theme.VipBonusFlag.Set(self, no, flag);
        }

        /// <summary>
        /// vip奖励状态
        /// </summary>
        /// <param name="self"></param>
        /// <param name="no"></param>
        public static bool IsVipBonused(this Theme self, int no)
        {
            return Theme.VipBonusFlag.Check(self, no);
        }

        /// <summary>
        /// 是否vip领取全部
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        public static bool IsAllVipBonused(this Theme self)
        {
            int max = self.GetMaxNo();
            return Theme.VipBonusFlag.TotalTrue(self, max) >= max;
        }

        /// <summary>
        /// 领取总数
        /// </summary>
        public static int TotalBonused(this Theme self)
        {
            return Theme.BonusFlag.TotalTrue(self, self.GetMaxNo());
        }

        /// <summary>
        /// 领取总数
        /// </summary>
        public static int TotalBonused(this Theme self, int maxNo)
        {
            return Theme.BonusFlag.TotalTrue(self, maxNo);
        }

        /// <summary>
        /// 第一个未领取奖励
        /// </summary>
        public static int FirstUnBonus(this Theme self, int maxNo = -1)
        {
            if (maxNo == -1)
                maxNo = self.GetMaxNo();
            // Same scheme for normal claims: -1 when entries 1..maxNo are all claimed.
            int result = Theme.BonusFlag.FirstFalse(self, maxNo, 1);
            if (maxNo >= result)
                return result;
            return -1;
        }

        /// <summary>
        /// 第一个未领取vip奖励
        /// </summary>
        public static int FirstUnBonusVip(this Theme self)
        {
            int maxNo = self.GetMaxNo();
            int result = Theme.VipBonusFlag.FirstFalse(self, maxNo, 1);
            if (maxNo >= result)
                return result;
            return -1;
        }

        /// <summary>
        /// 获取领取状态
        /// </summary>
        public static int GetBonusState(this Theme self, int no)
        {
            if (self.IsFinish(no))
            {
                // Result codes: 0 claimable, 1 claimed, 2 not finished.
                return self.IsBonused(no) ? 1 : 0;
            }

            return 2;
        }

        /// <summary>
        /// 获取领取状态
        /// </summary>
        public static int GetTaskBonusState(this Theme self, int no, bool isRed = true)
        {
            if (self.IsTaskFinish(no))
            {
                // Tasks add code 4 for a claimable task when isRed is set, used instead of 0.
                return self.IsTaskBonused(no) ? 1 : (isRed ? 4 : 0);
            }

            return 2;
        }

        /// <summary>
        /// 可领取
        /// </summary>
        public static bool HasBonus(this Theme self, int no)
        {
            return !self.IsBonused(no) && self.IsFinish(no);
        }

        /// <summary>
        /// Vip可领取
        /// </summary>
        public static bool HasVipBonus(this Theme self, int no)
        {
            // VIP claims need VIP status, an unclaimed VIP flag, and the entry finished.
            return self.IsVip && !self.IsVipBonused(no) && self.IsFinish(no);
        }

        /// <summary>
        /// 清除领取记录
        /// </summary>
        public static void ClearBonused(this Theme self)
        {
            // Clears claim flags up to the highest entry number.
            Theme.BonusFlag.Clear(self, self.GetMaxNo());
        }

        private static void ClearVipBonused(this Theme self)
        {
            Theme.VipBonusFlag.Clear(self, self.GetMaxNo());
        }

        /// <summary>
        /// 获取绑定物品
        /// </summary>
        public static List<BonusInfo> GetBonusInfos(this Theme self, int no)
        {
            return self.GetConfig(no).GetBonusInfos();
        }

        /// <summary>
        /// 检查是否开启
        /// </summary>
        public static bool IsOpening(this Theme self)
        {
            ThemesConfig config = ThemesConfigCategory.Instance.Get(self.ID);
            // A missing or disabled config closes the theme, as do the time window and the unlock
            // condition.
            if (config == null || config.Disable)
                return false;
            if (self.IsExpired())
                return false;
            if (!config.IsUnlock(self.Domain))
                return false;

            return true;
        }

        /// <summary>
        /// 是否过期
        /// </summary>
        public static bool IsExpired(this Theme self)
        {
            int now = DateMgr.Game.Now;
            // A StartTime or EndTime of 0 leaves that side open. EndTime itself already counts as
            // expired.
            if (self.StartTime > 0 && now < self.StartTime)
                return true;
            if (self.EndTime > 0 && self.EndTime <= now)
                return true;

            return false;
        }

        public static bool CanUpgrade(this Theme self)
        {
            return ThemesConfigCategory.Instance.CanUpgrade(self.ID);
        }

        public static List<BonusInfo> GetUpgradeBonus(this Theme self)
        {
            BonusInfos result = BonusInfos.Create();

            foreach (KeyValuePair<int, ThemeConfig> pair in self.GetConfigs())
            {
                // Side effect: each paid entry gets one progress and its rewards; free entries are
                // skipped.
                if (pair.Value.IsFree())
                    continue;

                self.AddProgress(pair.Value.No, 1);
                result.Add(pair.Value.GetBonusInfos());
            }

            return result.Export();
        }

        public static int GetCondition(this Theme self, int no)
        {
            ThemeConfig config = self.GetConfig(no);
            // A missing config yields int.MaxValue, so conditions fail, and Cond2 falls back to 1.
            return config != null ? config.Cond : int.MaxValue;
        }

        public static int GetCondition2(this Theme self, int no)
        {
            ThemeConfig config = self.GetConfig(no);
            return config != null ? config.Cond2 : 1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ThemeConfigCategory GetCategory(this Theme self)
        {
            // GetConfig on an unknown theme id returns null here, so GetCategory's dereference
            // throws.
            return ThemesConfigCategory.Instance.Get(self.ID).GetCategory();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ThemesConfig GetConfig(this Theme self)
        {
            return ThemesConfigCategory.Instance.Get(self.ID);
        }

        public static ThemeConfig GetConfig(this Theme self, int no)
        {
            return self.GetCategory()?.GetConfig(self, no);
        }

        public static ThemeConfig GetFirstConfig(this Theme self)
        {
            return self.GetCategory()?.GetFirst(self);
        }

        public static ThemeConfig GetLastConfig(this Theme self)
        {
            return self.GetCategory()?.GetLast(self);
        }

        public static Dictionary<int, ThemeConfig> GetConfigs(this Theme self)
        {
            return self.GetCategory()?.GetConfigs(self);
        }

        public static int GetMaxNo(this Theme self)
        {
            // A missing category gives max number 0, so flag counts and loops cover nothing.
            return self.GetCategory()?.GetMaxNo(self) ?? 0;
        }

        #endregion

        #region 0.主题活动任务

        public static int GetTaskProg(this Theme self, int taskId)
        {
            switch (self)
            {
                case ThemeGiftTask:
                case ThemeHomoTask:
                case ThemeShopLevel:
                case ThemeBlindBox:
                    // These task themes share one progress value for every task.
                    return self.ProgValue;
                case ThemeStepCharge:
                    // Step charges measure tasks by entries claimed.
                    return self.TotalBonused();
                case ThemeRush theme:
                    // Rush uses the shared value set from outside the role.
                    return theme.ShareProgValue;
                case RallyMatch theme:
                {
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    // Match tasks use the shared Theme task table below.
                    return self.GetTaskProgValue(config, config.Task);
                }
                case CarnivalCard theme:
                {
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    if (config != null)
                        return theme.GetTaskProgValue(config, config.Task);
                    return 0;
                }
                case ValentineQuestion theme:
                {
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    if (config != null)
                        return theme.GetTaskProgValue(config, config.Task);
                    return 0;
                }
                case MidAutumnStack theme:
                {
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    if (config != null)
                        return theme.GetTaskProgValue(config, config.Task);
                    return 0;
                }
                case YummyFlappy theme:
                {
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    if (config != null)
                        return theme.GetTaskProgValue(config, config.Task);
                    return 0;
                }
                case IceSnowDraw _:
                case SpringOutingDraw _:
                    return self.ProgValue3;
                case ThemeCampTask theme:
                {
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    if (config != null)
                        return theme.GetCampWarTaskProgress(config.TaskId);
                    return 0;
                }
                case ThemeGroupTask _:
                {
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    // Group 0 tasks read ProgValue; others read ProgValue2.
                    return config.Group == 0 ? self.ProgValue : self.ProgValue2;
                }
                case YummySynthesis theme:
                {
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    if (config != null)
                        return theme.GetTaskProgValue(config, config.Task);
                    return 0;
                }
                case DodgeBall theme:
                {
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    if (config != null)
                        return theme.GetTaskProgValue(config, config.Task);
                    return 0;
                }
                case PaperKite theme:
                {
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    if (config != null)
                        return theme.GetTaskProgValue(config, config.Task);
                    return 0;
                }
                case BubbleDragon theme:
                {
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    if (config != null)
                        return theme.GetTaskProgValue(config, config.Task);
                    return 0;
                }
                case ThemeJumpMapGame theme:
                {
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    if (config != null)
                        return theme.GetTaskProgValue(config, config.Task);
                    return 0;
                }
                case ThemeMergeBigWatermelon theme:
                {
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    if (config != null)
                        return theme.GetTaskProgValue(config, config.Task);
                    return 0;
                }
                default:
                {
                    // Other themes read the shared table; an unknown task id gives 0.
                    ThemeTaskConfig config = self.GetTaskConfig(taskId);
                    if (config != null)
                        return self.GetTaskProgValue(config, config.Task);
                    return 0;
                }
            }
        }

        /// <summary>
        /// 嘉年华扑克任务进度
        /// </summary>
        private static int GetTaskProgValue(this CarnivalCard self, ThemeTaskConfig task,
            ThemeTaskPoolConfig config)
        {
            // Card tasks read per-type collected counts (TaskArg is the type), scores, or the best
            // streak.
            switch (config.Id)
            {
                case 38: return self.GetDailyCardNum(task.TaskArg);
                case 39: return self.DailyScore;
                case 43: return self.TotalScore;
                case 40: return self.GetTotalCardNum(task.TaskArg);
                case 41: return self.MaxSerialTimes;
            }

            return 0;
        }

        private static int GetTaskProgValue(this ValentineQuestion self, ThemeTaskConfig task,
            ThemeTaskPoolConfig config)
        {
            switch (config.Id)
            {
                case 88: return self.JoinTimes;
            }

            return 0;
        }

        private static int GetTaskProgValue(this YummyFlappy self, ThemeTaskConfig task, ThemeTaskPoolConfig config)
        {
            switch (config.Id)
            {
                case 55: return self.JoinTimes;
                case 56: return self.DailyScore;
                case 57: return self.TotalScore;
            }

            return 0;
        }

        /// <summary>
        /// 活动任务进度
        /// </summary>
        private static int GetTaskProgValue(this Theme self, ThemeTaskConfig task, ThemeTaskPoolConfig config)
        {
            // Specific pool tasks read role-wide state instead of theme progress.
            if (config.IsSpecific)
            {
                switch (config.Id)
                {
                    case 1001: return self.StepDays;
                    case 1002: return self.Domain.TotalPassLevel;
                    case 2010: return self.Domain.VipLevel;
                    case 1003: return self.Domain.Level;
                    // Tower level is stored one ahead of the floors cleared, hence the minus one.
                    case 1011: return self.Domain.Profile.TowerLevel - 1;
                    case 1014: return self.Domain.GetRecord(RecordType.IfrIteration, task.TaskArg);
                    case 1028: return self.Domain.SecretMapInfo.GetFinishValue(task.TaskArg);
                    case 2003: return self.Domain.PowerChip.Level;
                    case 2001: return self.Domain.GetRecord(RecordType.PackTotalPoint);
                    case 2002: return 0;
                    case 2004: return self.Domain.Profile.IsExercisePveBeginnerFinish() ? 1 : 0;
                    case 2005: return self.Domain.Profile.IsExercisePveAdvanceFinish() ? 1 : 0;
                    case 2006: return self.Domain.Profile.IsExercisePvpBeginnerFinish() ? 1 : 0;
                    case 2007: return self.Domain.Profile.IsExercisePvpAdvanceFinish() ? 1 : 0;
                    case 2008: return self.Domain.Legion.IsJoin ? 1 : 0;
                    case 2009: return self.Domain.EngineTalentInfo.Level;
                    default: return 0;
                }
            }
            else
            {
                switch (config.Id)
                {
                    case 1: return 1;
                    // Task 18 completes from the second step day on.
                    case 18: return self.StepDays > 1 ? 1 : 0;
                    case 20:
                        int max = self.GetTaskCategory().MaxId;
                        // Task 20 counts all claimed tasks of the theme.
                        return Theme.TaskBonusFlag.TotalTrue(self, max);
                    case >= 123 and <= 129:
                        // Camp-war task ids 123 to 129 apply only to camp tasks; other themes get
                        // 0.
                        if (self is not ThemeCampTask campTask)
                            return 0;
                        return campTask.GetCampWarTaskProgress(config.Id);
                    case 19 or 114: return self.Domain.IsInSeasonCard() ? 1 : 0;
                    case 21 or 113: return self.Domain.IsInMonthCard() ? 1 : 0;
                    case 30 or 32: return self.ProgLong3 > 0 ? 1 : 0;
                    // The long value is capped at int.MaxValue before the cast.
                    case 31 or 33: return self.ProgLong2 < int.MaxValue ? (int) self.ProgLong2 : int.MaxValue;
                    case 34:
                    {
                        (int first, int last) = self.GetTaskCategory().GetBounds(task.TaskArg);
                        // Counts claimed tasks in the group: the run of claims from first up to
                        // the first unclaimed one, plus each claimed task after it. For example,
                        // first 5, last 9, claims 5, 6, 8 give 2 + 1 = 3.
                        int firstUnBonused = Theme.TaskBonusFlag.FirstFalse(self, last, first);
                        int taskCount = firstUnBonused - first;
                        for (int i = firstUnBonused + 1; i <= last; i++)
                        {
                            if (Theme.TaskBonusFlag.Check(self, i))
                            {
                                taskCount++;
                            }
                        }

                        return taskCount;
                    }
                    case 51: return self.ProgValue3;
                    case 49: return self.ProgValue2;
                    case 50:
                    case 69: return self.ProgValue;
                    case 63: return self.Domain.GetDailyRecord(RecordType.Explore);
                    case 64: return self.Domain.GetDailyTaskProg(20);
                    case 65: return self.Domain.GetDailyTaskProg(21);
                    case 66: return self.Domain.GetDailyTaskProg(22);
                    // Completed only when ProgValue3 holds today's day start.
                    case 70: return self.ProgValue3 == DateMgr.Game.GetDayStartTime() ? 1 : 0;
                    // Counts only during the step named by TaskArg.
                    case 71: return self.Step != task.TaskArg ? 0 : self.ProgValue;
                    case 72:
                    case 94: return self.ProgValue > 0 ? 1 : 0;
                    case 73:
                    case 95: return self.ProgValue;
                    case 77:
                    case 112: return self.ProgValue2;
                    case 87: return self.Domain.GetDailyRecord(RecordType.FbChallenge);
                    case 111: return self.Domain.GetDailyRecord(RecordType.UnionBoss);
                    case 93: return self.ProgValue2;
                    case 92: return self.Domain.GetDailyRecord(RecordType.WorldBossDamage);
                    case 99: return self.ProgValue;
                    case 115: return self.ProgValue3;
                    default:
                        // Unlisted pool ids use stored progress: by task id, or TaskId for train
                        // themes, unless a DataKey holds it.
                        int value = task.Id;
                        if (self is ThemeTrain) value = task.TaskId;
                        if (string.IsNullOrEmpty(config.DataKey))
                            return Theme.TaskProgValue.Get(self, value);
                        else
                            return self.GetInt(config.DataKey);
                }
            }
        }

        private static int GetCampWarTaskProgress(this ThemeCampTask self, int taskType)
        {
            // Counters belong to the camp-war version that matches this theme's StartTime; any
            // other version gives 0.
            CampWarInfo info = self.Domain.CampWarInfo;
            
            // 验证活动版本是否匹配
            if (info.Version != self.StartTime)
                return 0;
            
            // 根据任务ID读取对应计数器
            switch (taskType)
            {
                case 123: // 行动力1
                    return info.AttackTokenUsed;
                case 124: // 行动力2
                    return info.MoveTokenUsed;
                case 125: // 驻扎次数
                    return info.AttackTimes;
                case 126: // 官府商店购买次数
                    return info.ShopBuyTimes;
                case 127: // 获取战功
                    return info.HonorGained;
                case 128: // 占领城市次数
                    return info.OccupyCityCount;
                case 129: // 完成阵营战任务数
                    return self.GetCampWarCompletedTaskCount();
                default:
                    return 0;
            }
        }

        private static int GetCampWarCompletedTaskCount(this ThemeCampTask self)
        {
            ThemeTaskConfigCategory category = self.GetTaskCategory();
            (int first, int _) = category.GetBounds(129);

            // Task 129 counts claimed tasks with ids below its group's first id, which must be
            // above 1.
            if (first <= 1)
                return 0;

            return Theme.TaskBonusFlag.TotalTrue(self, first - 1);
        }

        /// <summary>
        /// 活动任务是否达成
        /// </summary>
        public static bool IsTaskFinish(this Theme self, int taskId)
        {
            ThemeTaskConfig config = self.GetTaskConfig(taskId);
            if (config == null)
                return false;
            switch (self)
            {
                case ThemeGiftTask:
                case ThemeHomoTask:
                case ThemeShopLevel:
                case ThemeBlindBox:
                    // The finish checks mirror GetTaskProg so progress and completion stay in
                    // step.
                    return self.ProgValue >= config.Cond;
                case ThemeRush theme:
                    return theme.ShareProgValue >= config.Cond;
                case ThemeHeroPlay:
                case ThemeStepCharge:
                    // Hero-play and step-charge tasks finish on the number of claimed entries.
                    return self.TotalBonused() >= config.Cond;
                case RallyMatch theme:
                    return self.GetTaskProgValue(config, config.Task) >= config.Cond;
                case CarnivalCard theme:
                    return theme.GetTaskProgValue(config, config.Task) >= config.Cond;
                case ValentineQuestion theme:
                    return theme.GetTaskProgValue(config, config.Task) >= config.Cond;
                case MidAutumnStack theme:
                    return theme.GetTaskProgValue(config, config.Task) >= config.Cond;
                case YummyFlappy theme:
                    return theme.GetTaskProgValue(config, config.Task) >= config.Cond;
                case IceSnowDraw _:
                case SpringOutingDraw _:
                    return self.ProgValue3 >= config.Cond;
                case ThemeCampTask theme:
                    return theme.GetCampWarTaskProgress(config.TaskId) >= config.Cond;
                case ThemeGroupTask _:
                    return (config.Group == 0 ? self.ProgValue : self.ProgValue2) >= config.Cond;
                case ThemeTrain theme:
                    // Train tasks unlock by group on step days; a later group is never finished
                    // early.
                    if (config.Group > self.StepDays)
                        return false;
                    return self.GetTaskProgValue(config, config.Task) >= config.Cond;
                case ThemeFreeHero _:
                    int freeTaskId = config.TaskId;
                    // Free-hero task 58 uses ProgValue; the others use the shared table.
                    if (freeTaskId == 58)
                        return self.ProgValue >= config.Cond;
                    else
                        return self.GetTaskProgValue(config, config.Task) >= config.Cond;
                case YummySynthesis theme:
                    return theme.GetTaskProgValue(config, config.Task) >= config.Cond;
                case DodgeBall theme:
                    return theme.GetTaskProgValue(config, config.Task) >= config.Cond;
                case PaperKite theme:
                    return theme.GetTaskProgValue(config, config.Task) >= config.Cond;
                case BubbleDragon theme:
                    return theme.GetTaskProgValue(config, config.Task) >= config.Cond;
                case ThemeJumpMapGame theme:
                    return theme.GetTaskProgValue(config, config.Task) >= config.Cond;
                case ThemeMergeBigWatermelon theme:
                    return theme.GetTaskProgValue(config, config.Task) >= config.Cond;
                default:
                    return self.GetTaskProgValue(config, config.Task) >= config.Cond;
            }
        }

        /// <summary>
        /// 活动任务可以领取
        /// </summary>
        public static bool HasTaskBonus(this Theme self, int taskId)
        {
            // Claimable means unclaimed and finished.
            return !self.IsTaskBonused(taskId) && self.IsTaskFinish(taskId);
        }

        /// <summary>
        /// 活动任务是否领取
        /// </summary>
        public static bool IsTaskBonused(this Theme self, int taskId)
        {
            return Theme.TaskBonusFlag.Check(self, taskId);
        }

        public static bool IsTaskVipBonused(this Theme self, int taskId)
        {
            return Theme.TaskVipBonusFlag.Check(self, taskId);
        }

        /// <summary>
        /// 活动任务是否领取全部
        /// </summary>
        public static bool IsTaskAllBonused(this Theme self)
        {
            int max = self.GetTaskCategory().MaxId;
            // All claimed when claims from 1 to the highest task id reach that count.
            return Theme.TaskBonusFlag.TotalTrue(self, max) >= max;
        }

        /// <summary>
        /// 活动任务领取总数
        /// </summary>
        public static int TotalTaskBonused(this Theme self)
        {
            int max = self.GetTaskCategory().MaxId;
            return Theme.TaskBonusFlag.TotalTrue(self, max);
        }

        /// <summary>
        /// 第一个未领取任务奖励
        /// </summary>
        public static int FirstUnBonusTask(this Theme self, int maxId = -1)
        {
            // A negative maxId means all tasks; -1 is returned when every task up to it is
            // claimed.
            if (maxId < 0)
                maxId = self.GetTaskCategory().MaxId;

            int result = Theme.TaskBonusFlag.FirstFalse(self, maxId, 1);
            if (maxId >= result)
                return result;

            return -1;
        }

        /// <summary>
        /// 活动任务奖励设置
        /// </summary>
        public static void SetTaskBonused(this Theme self, int taskId, bool flag = true)
        {
            Theme.TaskBonusFlag.Set(self, taskId, flag);
        }

        /// <summary>
        /// 活动任务Vip奖励设置
        /// </summary>
        public static void SetTaskVipBonused(this Theme self, int taskId, bool flag = true)
        {
            Theme.TaskVipBonusFlag.Set(self, taskId, flag);
        }

        /// <summary>
        /// 清除领取记录
        /// </summary>
        public static void ClearTaskBonused(this Theme self)
        {
            // Clears task claims up to the highest task id.
            Theme.TaskBonusFlag.Clear(self, self.GetMaxTaskId());
        }

        public static ThemeTaskConfigCategory GetTaskCategory(this Theme self)
        {
            return ThemesConfigCategory.Instance.Get(self.ID).GetTaskCategory();
        }

        public static ThemeTaskConfig GetTaskConfig(this Theme self, int taskId)
        {
            return self.GetTaskCategory()?.Get(taskId);
        }

        public static Dictionary<int, ThemeTaskConfig> GetTasks(this Theme self)
        {
            return self.GetTaskCategory()?.GetTasks();
        }

        public static Dictionary<int, List<ThemeTaskConfig>> GetGroupTasks(this Theme self)
        {
            return self.GetTaskCategory()?.GetGroupTasks();
        }

        public static int GetMaxTaskId(this Theme self)
        {
            // GetTaskCategory must be non-null here, unlike GetTaskConfig, which tolerates null.
            return self.GetTaskCategory().MaxId;
        }

        #endregion

        #region 34.圣诞嘉年华——英雄回投惊喜礼遇

        public static int GetDrawCount(this ThemePresent self)
        {
            int count = 0;
            Dictionary<int, ThemeConfig> configs = self.GetConfigs();
            foreach (ThemeConfig config in configs.Values)
            {
                // A present draw counts as taken when its entry is claimed.
                count += self.IsBonused(config.No) ? 1 : 0;
            }

            return count;
        }

        public static string CheckPresentDraw(this ThemePresent self)
        {
            if (self == null || !self.IsOpening())
                return "Activity_Expired";
            int count = self.GetDrawCount();
            ThemeConfigCategory config = self.GetConfig().GetCategory3<ThemeConfigCategory>();
            // Draws end once the count reaches the draw table's Count.
            if (count >= config.Count)
                return "Theme_AllBonused";
            Dictionary<int, ThemeConfig> configs = self.GetConfigs();
            ThemePresentGroupConfigCategory category =
                self.GetConfig().GetCategory2<ThemePresentGroupConfigCategory>();
            foreach (ThemeConfig item in configs.Values)
            {
                List<ThemePresentGroupConfig> groups = category.GetConfigs(item.Group);
                // Groups with more than one reward option must have a chosen item before drawing.
                if (groups.Count > 1 && ThemePresent.BonusItemValue.Get(self, item.No) <= 0)
                    return "Theme_Bonus_NoSelected";
            }

            // The next draw's cost comes from draw entry count + 1, and the role must hold it.
            var next = config.Get(count + 1) as IThemePresentDrawConfig;
            if (!self.Domain.CheckCost(next.DrawItem, next.DrawNum))
                return "Theme_TrainPoint_NotEnough";
            return null;
        }

        public static int GetDrawBonus(this ThemePresent self, int index)
        {
            return ThemePresent.BonusItemValue.Get(self, index);
        }

        #endregion

        #region 4.主题活动-英杰远征

        public static int GetThemeHeroHolyItemLv(this Theme self)
        {
            ThemesConfig config = self.GetConfig();
            ThemeChapterConfigCategory category = config.GetCategory2<ThemeChapterConfigCategory>();
            // Holy item level comes from the prepared config of the next chapter after the current
            // progress; -1 when none.
            ThemeChapterConfig chapterConfig = category.GetNextConfig(self.ProgValue);
            if (chapterConfig != null)
            {
                if (ThemeHeroPrepareConfigCategory.Instance.CheckGroups(self))
                {
                    Dictionary<int, ThemeHeroPrepareConfig> dictionary =
                        ThemeHeroPrepareConfigCategory.Instance.GetGroups(self);
                    if (dictionary.TryGetValue(chapterConfig.No, out ThemeHeroPrepareConfig prepareConfig))
                    {
                        return prepareConfig.HolyItemLv;
                    }
                }
            }

            return -1;
        }

        #endregion

        #region 19.酒馆赠礼

        public static bool IsGroupMutex(this ThemeChainGift self)
        {
            return self.GetConfig().Mutex;
        }

        #endregion

        #region 20.圣诞嘉年华——英雄回投积分加速

        public static List<BonusInfo> GetHeroBoostBonus(this ThemeHeroBoostGift self, int id)
        {
            List<BonusInfo> result = new List<BonusInfo>();
            List<BonusInfo> bonuses = self.GetCategory().Get(id).GetBonusInfos();
            foreach (BonusInfo bonus in bonuses)
            {
                BonusInfo clone = bonus.Clone();
                // Rewards are cloned, so the config stays untouched, and class id 1 is replaced by
                // the selected unit's piece id.
                if (clone.ClassId == 1)
                    clone.ClassId = SingleComponent<ItemHelper>.Instance.GetUnitPieceID(self.SelectUnit);
                result.Add(clone);
            }

            return result;
        }

        public static BonusInfo GetCustomBonus(this ThemeCustomGift self, int no, int index)
        {
            // Custom choices are stored under keys of the form no_index; an unset choice reads 0.
            int id = self.SelectCustom?.QueryInt($"{no}_{index}") ?? 0;
            return ThemeGiftCustomPoolConfigCategory.Instance.Get(id)?.GetFirstBonus();
        }

        public static ThemeGiftCustomPoolConfig GetCustomPool(this ThemeCustomGift self, int no, int index)
        {
            if (index <= 0)
                return null;
            return ThemeGiftCustomPoolConfigCategory.Instance.Get(self.GetCustom(no, index));
        }

        public static bool CheckFillCustom(this ThemeCustomGift self, int no)
        {
            ThemeConfig config = self.GetConfig(no);
            int length = config.Custom?.Length ?? 0;
            for (int i = 1; i <= length; i++)
            {
                // Complete when each custom slot of the entry holds a positive choice.
                if (self.GetCustom(no, i) <= 0)
                    return false;
            }

            return true;
        }

        public static string CheckSetCustom(this ThemeCustomGift self, int no, IList<int> list, Player player)
        {
            if (list == null || list.Count == 0)
                return "Data_Error";
            ThemeConfig config = self.GetConfig(no);
            if (config == null || config.Custom == null || config.Custom.Length == 0)
                return "Data_Error";
            int length = config.Custom?.Length ?? 0;
            // The list holds pairs (slot, pool id), read two at a time.
            for (int i = 0; i < list.Count; i += 2)
            {
                int slot = list[i];
                int id = list[i + 1];
                // Slots are 1-based up to the entry's custom length.
                if (slot <= 0 || slot > length)
                    return "Data_Error";

                ThemeGiftCustomPoolConfig poolConfig = ThemeGiftCustomPoolConfigCategory.Instance.Get(id);
                // The pool item must match the slot's type, the player's level and any unlock
                // kind.
                if (poolConfig == null || poolConfig.Type != config.Custom[slot - 1] ||
                    player.Level < poolConfig.LevelLimit ||
                    (poolConfig.UnlockKind != 0 && !player.IsUnlock(poolConfig.UnlockKind)))
                    return "Data_Error";
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int GetCustom(this ThemeCustomGift self, int no, int index)
        {
            return self.SelectCustom?.QueryInt($"{no}_{index}") ?? 0;
        }

        public static void SetCustom(this ThemeCustomGift self, int no, int index, int value)
        {
            self.SelectCustom = self.SelectCustom ?? new DData();
            self.SelectCustom.SetInt($"{no}_{index}", value);
            // Self-assignment runs the setter after the in-place change.
            self.SelectCustom = self.SelectCustom;
        }

        #endregion

        #region 84.活动-等级限时礼包

        public static int GetThemeLevel(this ThemeLimitedPassShop self)
        {
            int level = CommonConfig.LimitedPassShopExp.Length - 1;
            for (int i = 0; i < CommonConfig.LimitedPassShopExp.Length; i++)
            {
                // Returns the first index whose threshold is above the experience. For example,
                // thresholds {100, 300, 600} with 150 give 1; 600 or more gives the last index, 2.
                if (self.ProgValue < CommonConfig.LimitedPassShopExp[i])
                {
                    return i;
                }
            }

            return level;
        }

        #endregion

        #region 84.回归活动

        public static void OnDailyUpdateWelcomeBack(this ThemeWelcomeBackBase theme)
        {
            // During the active period only daily marks are set. Otherwise the previous period is
            // closed before a new one is checked, so ending and restarting do not overlap.
            if (theme.IsInStartupState())
                theme.WelcomeBackDaily();
            else // 回归后需要每天处理
            {
                theme.WelcomeBackOver();
                theme.WelcomeBackEnter();
            }
        }

        public static void WelcomeBackDaily(this ThemeWelcomeBackBase theme)
        {
            // Day numbers start at 1 on the StartupTime day.
            int day = (int) ((DateMgr.Game.GetDayStartTime() - theme.StartupTime) / DateMgr.DayTime) + 1;

            switch (theme)
            {
                case ThemeWelcomeBackSign sign:
                    ThemeWelcomeBackSign.LogInFlag.Set(sign, day, true);
                    break;
                case ThemeWelcomeBackCharged _:
                    // Daily charged clears only entry 0's claim flag.
                    theme.SetBonused(0, false);
                    break;
                case ThemeWelcomeBackDaily _:
                    ThemeWelcomeBackDaily.LogInFlag.Set(theme, day, true);
                    break;
            }
        }

        /// <summary>
        /// The title is localized once when the class loads; the content key is localized at send
        /// time.
        /// </summary>
        private static string Mail_ThemeWelcomeBackSignTitle = Mail.Localize(nameof(Mail_ThemeWelcomeBackSignTitle));
        private static string Mail_ThemeWelcomeBackSignContent = nameof(Mail_ThemeWelcomeBackSignContent);

        public static void WelcomeBackOver(this ThemeWelcomeBackBase theme)
        {
            // StartupTime 0 means no open period, so closing happens once.
            if (theme.StartupTime == 0)
                return;
            theme.StartupTime = 0;

            switch (theme)
            {
                case ThemeWelcomeBackSign sign:
                    Dictionary<int, int> dictionary = new Dictionary<int, int>();
                    for (int n = 1; n <= 10; n++)
                    {
                        // Days 1 to 10 that were signed but unclaimed are marked claimed and their
                        // rewards summed per item id.
                        if (!sign.IsBonused(n) && ThemeWelcomeBackSign.LogInFlag.Check(sign, n))
                        {
                            sign.SetBonused(n);

                            //统计奖励
                            ThemeConfig config = sign.GetConfig(n);
                            if (config != null)
                            {
                                List<BonusInfo> bonuses = config.GetBonusInfos();
                                if (bonuses != null)
                                {
                                    foreach (BonusInfo bonus in bonuses)
                                    {
                                        dictionary.TryGetValue(bonus.ClassId, out int amount);
                                        dictionary[bonus.ClassId] = amount + bonus.Amount;
                                    }
                                }
                            }
                        }
                    }

                    // The summed rewards go out in one mail.
                    if (dictionary.Count > 0)
                    {
                        List<BonusInfo> bonuses = new List<BonusInfo>();
                        foreach (var pair in dictionary)
                        {
                            bonuses.Add(BonusInfo.Build(pair.Key, pair.Value));
                        }

                        MailComponentSystem.Post(Mail.Personal.Create(Mail_ThemeWelcomeBackSignTitle,
                                Mail.Localize(Mail_ThemeWelcomeBackSignContent))
                            .SetAttach(bonuses, "回归活动")
                            .SetSendTime(DateMgr.Game.Now), theme.Domain.Guid);
                    }

                    break;
            }
        }

        public static void WelcomeBackEnter(this ThemeWelcomeBackBase theme)
        {
            // A new period needs an offline record and role level 60.
            if (theme.Domain.Figure.LastOfflineTime <= 0)
                return;

            if (theme.Domain.Level < 60)
                return;

            // Offline for at least 864000 past its day start, and offline later than the last
            // trigger (DownTime), so one absence starts at most one period.
            if (DateMgr.Game.GetDayStartTime(theme.Domain.Figure.LastOfflineTime) + 864000
                <= DateMgr.Game.GetDayStartTime() &&
                theme.Domain.Figure.LastOfflineTime > theme.DownTime)
            {
                theme.StartupTime = DateMgr.Game.GetDayStartTime();
                theme.DownTime = theme.Domain.Figure.LastOfflineTime;

                switch (theme)
                {
                    case ThemeWelcomeBack back:
                        back.ClearBonused();
                        break;
                    case ThemeWelcomeBackSign sign:
                        sign.ClearBonused();
                        // Sign-in marks restart at day 1, which is set at once.
                        ThemeWelcomeBackSign.LogInFlag.Clear(sign, 1);
                        ThemeWelcomeBackSign.LogInFlag.Set(sign, 1, true);
                        break;
                    case ThemeWelcomeBackOnlyGift _:
                    case ThemeWelcomeBackShop _:
                    case ThemeWelcomeBackGift _:
                        ThemeConfigCategory category = theme.GetConfig()?.GetCategory();
                        if (category != null)
                        {
                            foreach (ThemeConfig item in category.Values)
                            {
                                // Purchase counts reset for every shop entry.
                                theme.ProgFragValue.Set(theme, item.No, 0);
                            }
                        }

                        break;
                    case ThemeWelcomeBackCharged ch:
                        ch.ProgValue = 0;
                        ch.ClearBonused();
                        break;
                    case ThemeWelcomeBackDaily daily:
                        // The battle point at return is stored; daily bonuses are computed from
                        // it.
                        daily.BattleChapter = theme.Domain.Profile.BattleChapter;
                        daily.BattleLevel = theme.Domain.Profile.BattleLevel;
                        ThemeWelcomeBackDaily.LogInFlag.Clear(daily, 1);
                        ThemeWelcomeBackDaily.LogInFlag.Set(daily, 1, true);
                        daily.ClearBonused();
                        break;
                }
            }
        }

        /// <summary>
        /// 是否在活动开启执行状态
        /// </summary>
        /// <returns></returns>
        public static bool IsInStartupState(this ThemeWelcomeBackBase theme)
        {
            // Active while today's start is within 864000 after StartupTime; StartupTime 0 has
            // long passed.
            return theme.StartupTime + 864000 > DateMgr.Game.GetDayStartTime();
        }

        /// <summary>
        /// 回归签到是否可以获得奖励
        /// </summary>
        /// <returns></returns>
        public static string CheckSignReward(this ThemeWelcomeBackSign theme, int day)
        {
            if (!theme.IsInStartupState())
                return "NoWelcomeBack";

            if (theme.IsBonused(day))
                return "Activity_Bonused";

            // Claimable when the day is signed; otherwise a generic error.
            if (theme.IsFinish(day))
                return null;

            return "Data_Error";
        }

        /// <summary>
        /// 是否正在进行回归礼包活动
        /// </summary>
        /// <param name="player"></param>
        /// <returns></returns>
        public static bool IsInThemeWelcomeBack(this Player player)
        {
            Theme theme = player.Role.GetThemeWelcomeBackMain();
            // The main welcome-back theme must be held and in its active period.
            return theme != null && (theme as ThemeWelcomeBackBase).IsInStartupState();
        }

        /// <summary>
        /// 获取回归每日资源奖励 - 仅一天的
        /// </summary>
        /// <returns></returns>
        public static List<BonusInfo> GetWelcomeBackDailyBonusOneDay(this ThemeWelcomeBackDaily theme)
        {
            List<BonusInfo> result = new List<BonusInfo>(4);

            // 玩家等级，上次扫荡到的点位
            int exploreTime = 24 * 60; //扫荡的时间,将扫荡时间提升至24小时
            // One day's reward is 1440 times the per-unit output of each enabled explore group at
            // the stored point.
            foreach (var exploreGroup in ExploreConfigCategory.Instance.GetGroups())
            {
                if (exploreGroup.Disable)
                    continue;

                //当前配置 金币
                ExploreConfig config = exploreGroup.GetConfig(theme.BattleChapter, theme.BattleLevel);

                // Only output types 1, 2 and 3 produce rewards.
                if (config == null || config.Type is not 1 and not 2 and not 3)
                    continue;

                int value = config.GetProduct(theme.BattleChapter, theme.BattleLevel);
                int num = exploreTime * value;
                if (num > 0)
                {
                    // A positive raw output is recomputed through the role's explore formula.
                    // Types 1, 3 and 2 are paid as items 1001, 1012 and 1003.
                    num = exploreTime * CalculateExploreProd(theme.Domain, config, value);
                    switch (config.Type)
                    {
                        case 1:
                            result.Add(BonusInfo.Build(1001, num));
                            break;
                        case 3:
                            result.Add(BonusInfo.Build(1012, num));
                            break;
                        case 2:
                            result.Add(BonusInfo.Build(1003, num));
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 计算单次探索产出
        /// </summary>
        internal static int CalculateExploreProd(Role role, ExploreConfig config, int value)
        {
            // Types 1 to 3 go through the role's gold, experience and unit-experience helpers; any
            // other type returns value unchanged.
            switch (config.Type)
            {
                case 1:
                    return role.GetExploreOnceGold(value);
                case 2:
                    return role.GetExploreOnceExp(value);
                case 3:
                    return role.GetExploreOnceUnitExp(value);
                default:
                    return value;
            }
        }

        /// <summary>
        /// 获取回归每日资源奖励
        /// </summary>
        /// <returns></returns>
        public static List<BonusInfo> GetWelcomeBackDailyBonus(this ThemeWelcomeBackDaily theme)
        {
            List<BonusInfo> list = theme.GetWelcomeBackDailyBonusOneDay();

            // Counts signed, unclaimed days up to today. Each reward is multiplied by that count,
            // so three such days triple the one-day amounts.
            int day = (int) ((DateMgr.Game.GetDayStartTime() - theme.StartupTime) / DateMgr.DayTime) + 1;
            int count = 0;
            for (int n = 1; n <= day; n++)
            {
                if (!theme.IsBonused(n) && ThemeWelcomeBackDaily.LogInFlag.Check(theme, n))
                {
                    count++;
                }
            }

            foreach (var info in list)
            {
                info.Amount *= count;
            }

            return list;
        }

        #endregion

        #region 5.等级推送VIP

        /// <summary>
        /// 获取key
        /// </summary>
        public static int GetLevelVipNo(this ThemeLevelVip self, int level, int no)
        {
            // Packs level and offset. For example, level 3, no 2 gives 3002.
            return level * 1000 + no;
        }

        /// <summary>
        /// 获取vip分组
        /// </summary>
        public static int GetVipGroup(this ThemeLevelVip self, int no)
        {
            // 3002 / 1000 gives group 3; GetVipNo gives 2.
            return no / 1000;
        }

        /// <summary>
        /// 获取当前档位偏移
        /// </summary>
        public static int GetVipNo(this ThemeLevelVip self, int no)
        {
            return no % 1000;
        }

        /// <summary>
        /// 子活动是否开启判断
        /// </summary>
        /// <param name="self"></param>
        /// <param name="themeNo"></param>
        /// <returns></returns>
        public static bool IsGroupVip(this Theme self, int themeNo)
        {
            // Reads the same bit that SetGroupVip sets.
            return BitsHelper.CheckBit(self.GroupVip, themeNo);
        }

        #endregion

        #region 25.对战

        public static int GetAnniversaryGameRankSubType(int themeId, int camp)
        {
            // For example, theme 57, camp 2 gives sub-type 572; camps must stay below 10.
            return themeId * 10 + camp;
        }

        #endregion

        #region 28.小丑卡车跳楼节

        /// <summary>
        /// 弹射的闪回次数 数目超过 1次就要购买闪回
        /// </summary>
        public static int GetMaxTimes(this MidAutumnStack self)
        {
            // One free attempt plus bought ones.
            return 1 + self.BuyTimes;
        }

        private static void ResetDaily(this MidAutumnStack self)
        {
            self.JoinTimes = 0;
            self.BuyTimes = 0;
            self.DailyScore = 0;
            self.ProgValue = 0;
        }

        private static int GetTaskProgValue(this MidAutumnStack self, ThemeTaskConfig task, ThemeTaskPoolConfig config)
        {
            switch (config.Id)
            {
                // Task 88 counts attempts; other ids give 0.
                case 88: return self.JoinTimes;
            }

            return 0;
        }

        #endregion
        
    }
}
