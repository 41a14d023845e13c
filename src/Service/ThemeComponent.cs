using System.Collections.Generic;
using System.Linq;
using ETHotfix;

namespace ETModel
{
    /// <summary>
    /// The server-side event services: task progress, ranks and claims. One shared instance (SingleComponent).
    /// </summary>
    public partial class ThemeComponent
    {
        private readonly Dictionary<int, ThemeHandler> handlers = new Dictionary<int, ThemeHandler>();

        /// <summary>
        /// Adds value to every task of the role's event id whose TaskArg is arg.
        /// </summary>
        public void AddTaskProg(Role role, int id, int value, int arg)
        {
            Theme theme = role.GetTheme(id);
            Dictionary<int, ThemeTaskConfig> tasks = theme?.GetTasks();
            if (tasks == null)
                return;

            // Tasks that share a counter (a DataKey, or a train TaskId) advance it once a call.
            HashSet<(string, int)> counters = new HashSet<(string, int)>();
            foreach (ThemeTaskConfig task in tasks.Values)
            {
                // Keyed as GetTaskProgValue reads it: train tasks by TaskId, the others by Id.
                int key = theme is ThemeTrain ? task.TaskId : task.Id;
                if (task.TaskArg == arg && counters.Add(string.IsNullOrEmpty(task.Task.DataKey) ? (null, key) : (task.Task.DataKey, 0)))
                    theme.AddTaskProgress(key, value, task.Task);
            }
        }

        /// <summary>
        /// Keeps the role's best score in the event's rank (one rank per step time, 0 when none).
        /// </summary>
        public void TryInsertRank(Role role, Theme theme, int score, long stepTime = 0)
        {
            Get(theme.ID).InsertRank(role.Guid, score, stepTime);
        }

        /// <summary>
        /// The event's rank for a step time: (role guid, best score), highest first.
        /// </summary>
        public IReadOnlyList<(long Guid, int Score)> GetRank(int themeId, long stepTime = 0)
        {
            return Get(themeId).GetRank(stepTime);
        }

        /// <summary>
        /// Marks entry no of the role's event claimed and pays its rewards.
        /// </summary>
        public void DoBonus(Role role, int themeId, int no)
        {
            Theme theme = role.GetTheme(themeId);
            theme.SetBonused(no);
            Pay(role, theme.GetBonusInfos(no));
        }

        /// <summary>
        /// Null when the task can be claimed, otherwise the error key.
        /// </summary>
        public string CheckBonusTask(Role role, int themeId, int taskId)
        {
            Theme theme = role.GetTheme(themeId);
            if (theme == null || !theme.IsOpening())
                return "Activity_Expired";
            if (!theme.IsTaskFinish(taskId))
                return theme.GetUnfinishError(taskId);
            if (theme.IsTaskBonused(taskId))
                return "Activity_Bonused";
            return null;
        }

        public IThemeHandler GetHandler(int themeId)
        {
            return Get(themeId);
        }

        /// <summary>
        /// The event's rank handler: null unless the void-clash table has the event.
        /// </summary>
        public IThemeRankHandler GetRankHandler(int themeId)
        {
            return Get(themeId) as Theme_VoidClashBattle;
        }

        /// <summary>
        /// The event's handler, made on first use: a Theme_VoidClashBattle when the void-clash table has the event.
        /// </summary>
        private ThemeHandler Get(int themeId)
        {
            if (!handlers.TryGetValue(themeId, out ThemeHandler handler))
            {
                handler = VoidClashBattleConfigCategory.Instance?.Get(themeId) != null ? new Theme_VoidClashBattle() : new ThemeHandler();
                handler.ThemeId = themeId;
                handlers[themeId] = handler;
            }

            return handler;
        }

        internal static void Pay(Role role, List<BonusInfo> bonuses)
        {
            if (bonuses == null)
                return;
            foreach (BonusInfo bonus in bonuses)
            {
                role.AddReward(bonus.ClassId, bonus.Amount, 0);
            }
        }
    }

    public interface IThemeHandler
    {
        void DoBonusTask(Role role, int taskId);
    }

    public interface IThemeRankHandler
    {
    }

    /// <summary>
    /// One event's handler: claims its tasks and keeps its ranks.
    /// </summary>
    public partial class ThemeHandler : IThemeHandler, IThemeRankHandler
    {
        private readonly Dictionary<long, List<(long Guid, int Score)>> ranks = new Dictionary<long, List<(long Guid, int Score)>>();

        public int ThemeId { get; internal set; }

        /// <summary>
        /// Marks the task claimed and pays the task's rewards.
        /// </summary>
        public void DoBonusTask(Role role, int taskId)
        {
            Theme theme = role.GetTheme(ThemeId);
            theme.SetTaskBonused(taskId);
            ThemeComponent.Pay(role, theme.GetTaskConfig(taskId).Bonus);
        }

        internal void InsertRank(long guid, int score, long stepTime)
        {
            if (!ranks.TryGetValue(stepTime, out List<(long Guid, int Score)> rank))
                ranks[stepTime] = rank = new List<(long Guid, int Score)>();

            int index = rank.FindIndex(e => e.Guid == guid);
            if (index >= 0)
            {
                // Only a better score replaces the role's entry.
                if (rank[index].Score >= score)
                    return;
                rank.RemoveAt(index);
            }

            // After every entry of the same or a higher score, so the earlier one keeps a tie.
            index = rank.FindIndex(e => e.Score < score);
            rank.Insert(index < 0 ? rank.Count : index, (guid, score));
        }

        internal IReadOnlyList<(long Guid, int Score)> GetRank(long stepTime)
        {
            return ranks.TryGetValue(stepTime, out List<(long Guid, int Score)> rank) ? rank : new List<(long Guid, int Score)>();
        }
    }

    /// <summary>
    /// A void-clash event's handler.
    /// </summary>
    public partial class Theme_VoidClashBattle : ThemeHandler
    {
        /// <summary>
        /// How many of the config's StageTimes have passed: 0 before the battle opens, 1 to 3 while it runs, 4 after.
        /// </summary>
        public int Stage
        {
            get
            {
                int now = DateMgr.Game.Now;
                return VoidClashBattleConfigCategory.Instance.Get(ThemeId).StageTimes.Count(t => t <= now);
            }
        }
    }

    public partial class VoidClashBattleConfig
    {
        /// <summary>
        /// The battle's schedule: the Unix times at which stages 1, 2 and 3 start and the battle ends.
        /// </summary>
        public int[] StageTimes { get; set; }
    }

    public partial class ThemeTaskConfig
    {
        /// <summary>
        /// The task's rewards, paid when it is claimed.
        /// </summary>
        public List<BonusInfo> Bonus { get; set; }
    }
}
