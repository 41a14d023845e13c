using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ETModel
{
    /// <summary>
    /// An event task. TaskId is its task type: the ThemeTaskPoolConfig id that Task resolves.
    /// Columns not declared here (e.g. "SubId") are read with QueryInt.
    /// </summary>
    public partial class ThemeTaskConfig : IConfig
    {
        public int Id { get; set; }

        public int TaskId { get; set; }

        public int TaskArg { get; set; }

        public int Group { get; set; }

        public int Cond { get; set; }

        public int Reset { get; set; }

        public ThemeTaskPoolConfig Task => ThemeTaskPoolConfigCategory.Instance?.Get(TaskId);

        [JsonExtensionData]
        public Dictionary<string, JsonElement> Extra { get; set; }

        public int QueryInt(string key)
        {
            return ConfigCategory.QueryInt(Extra, key);
        }
    }

    /// <summary>An event's task table, by Id; tasks are also grouped by Group.</summary>
    public partial class ThemeTaskConfigCategory : ConfigCategory<ThemeTaskConfig>
    {
        private Dictionary<int, ThemeTaskConfig> tasks;

        private Dictionary<int, List<ThemeTaskConfig>> groups;

        public Dictionary<int, ThemeTaskConfig> GetTasks()
        {
            return tasks;
        }

        /// <summary>The group's tasks (empty when it has none).</summary>
        public List<ThemeTaskConfig> GetTasks(int group)
        {
            return Find(groups, group) ?? new List<ThemeTaskConfig>();
        }

        public Dictionary<int, List<ThemeTaskConfig>> GetGroupTasks()
        {
            return groups;
        }

        /// <summary>First and last task id of the group; (0, -1), an empty range, when it has none.</summary>
        public (int, int) GetBounds(int group)
        {
            List<ThemeTaskConfig> list = Find(groups, group);
            return list == null ? (0, -1) : (list.Min(t => t.Id), list.Max(t => t.Id));
        }

        protected override void AfterLoad()
        {
            tasks = Values.ToDictionary(t => t.Id);
            groups = GroupBy(t => t.Group);
        }
    }

    /// <summary>A task type: a DataKey keeps the progress in the theme's named int store; IsSpecific reads it from the role.</summary>
    public partial class ThemeTaskPoolConfig : IConfig
    {
        public int Id { get; set; }

        public string DataKey { get; set; }

        public bool IsSpecific { get; set; }
    }

    public partial class ThemeTaskPoolConfigCategory : ConfigCategory<ThemeTaskPoolConfig>
    {
        public static ThemeTaskPoolConfigCategory Instance { get; private set; }
    }
}
