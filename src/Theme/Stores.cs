using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// Base of the per-index stores. A store object is only a key: its entries live inside the theme
    /// passed in, so two themes, or two stores, never share an entry. An index never set reads 0.
    /// </summary>
    public abstract partial class ThemeStore
    {
        protected int Read(Theme theme, int index)
        {
            return theme.Stores.TryGetValue(this, out Dictionary<int, int> table) ? table.GetValueOrDefault(index) : 0;
        }

        protected void Write(Theme theme, int index, int value)
        {
            if (!theme.Stores.TryGetValue(this, out Dictionary<int, int> table))
            {
                theme.Stores[this] = table = new Dictionary<int, int>();
            }

            table[index] = value;
        }

        /// <summary>
        /// Empties the whole store. max is no bound: CarnivalCard.Generate clears with 1 to reset all turned flags.
        /// </summary>
        public void Clear(Theme theme, int max)
        {
            theme.Stores.Remove(this);
        }

        /// <summary>
        /// How many of the indexes 1..max are set.
        /// </summary>
        protected int CountSet(Theme theme, int max)
        {
            int count = 0;
            for (int i = 1; i <= max; i++)
            {
                if (Read(theme, i) != 0)
                    count++;
            }

            return count;
        }
    }

    /// <summary>
    /// A bool per index.
    /// </summary>
    public partial class ThemeFlag : ThemeStore
    {
        public bool Check(Theme theme, int index)
        {
            return Read(theme, index) != 0;
        }

        public void Set(Theme theme, int index, bool flag)
        {
            Write(theme, index, flag ? 1 : 0);
        }

        public int TotalTrue(Theme theme, int max)
        {
            return CountSet(theme, max);
        }

        /// <summary>
        /// The first index from start on that is not set, or max + 1 when all up to max are.
        /// </summary>
        public int FirstFalse(Theme theme, int max, int start)
        {
            for (int i = start; i <= max; i++)
            {
                if (!Check(theme, i))
                    return i;
            }

            return max + 1;
        }
    }

    /// <summary>
    /// An int per index.
    /// </summary>
    public partial class ThemeValue : ThemeStore
    {
        public int Get(Theme theme, int index)
        {
            return Read(theme, index);
        }

        public void Set(Theme theme, int index, int value)
        {
            Write(theme, index, value);
        }

        public void Add(Theme theme, int index, int value)
        {
            Write(theme, index, Read(theme, index) + value);
        }

        public void Sub(Theme theme, int index, int value)
        {
            Add(theme, index, -value);
        }

        public void Clear(Theme theme)
        {
            theme.Stores.Remove(this);
        }

        public bool IsEmpty(Theme theme, int max)
        {
            return CountSet(theme, max) == 0;
        }

        public int GetNonZeroCount(Theme theme, int max)
        {
            return CountSet(theme, max);
        }
    }
}
