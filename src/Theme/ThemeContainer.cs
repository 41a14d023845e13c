using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The role's events, by Index.
    /// </summary>
    public partial class ThemeContainer
    {
        private readonly Dictionary<string, Theme> themes = new Dictionary<string, Theme>();

        public ThemeContainer(Role domain)
        {
            Domain = domain;
        }

        public Role Domain { get; }

        public IEnumerable<Theme> Values => themes.Values;

        /// <summary>
        /// Adds an event built by the host (ID, StartTime, EndTime set) to this role; its Index is
        /// its ID as text.
        /// </summary>
        public void Add(Theme theme)
        {
            theme.Domain = Domain;
            theme.Index = theme.ID.ToString();
            themes.Add(theme.Index, theme);
        }

        public void Remove(string index)
        {
            themes.Remove(index);
        }
    }
}
