using System;
using System.IO;
using System.Threading;
using ETModel;
using Xunit;

// The config tables are process-wide singletons, and each test class loads its own set.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Themes.Tests
{
    /// <summary>What the host does before it calls ThemeExtension: load tables, build a role, add events.</summary>
    internal static class Fixture
    {
        private static long lastGuid = 1000;

        public static int Now => DateMgr.Game.Now;

        /// <summary>Loads the tables of tests/Config/{set}.</summary>
        public static void Load(string set)
        {
            ConfigLoader.Load(Path.Combine(AppContext.BaseDirectory, "Config", set));
        }

        public static Role NewRole(int level = 10)
        {
            return new Role(Interlocked.Increment(ref lastGuid)) { Level = level };
        }

        /// <summary>Adds an event that opened a day ago and ends in a week, as the host adds it.</summary>
        public static T Add<T>(Role role, int id, int start = -DateMgr.DayTime, int end = 7 * DateMgr.DayTime) where T : Theme, new()
        {
            T theme = new T { ID = id, StartTime = Now + start, EndTime = Now + end };
            role.Themes.Add(theme);
            return theme;
        }
    }
}
