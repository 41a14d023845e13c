using System.Collections.Generic;

namespace ETModel
{
    public partial class Mail
    {
        public string Title { get; private set; }

        public string Content { get; private set; }

        public List<BonusInfo> Attach { get; private set; } = new List<BonusInfo>();

        /// <summary>
        /// Where the attached items come from, for the item log.
        /// </summary>
        public string LogFrom { get; private set; }

        /// <summary>
        /// The mail's date; Post stamps the current time when none was set.
        /// </summary>
        public long SendTime { get; private set; }

        /// <summary>
        /// The key's text from the localization table; the key itself when it has no entry or no table is loaded.
        /// </summary>
        public static string Localize(string key)
        {
            return LocalizationConfigCategory.Instance?.GetText(key) ?? key;
        }

        public Mail SetAttach(IList<BonusInfo> attach, string logFrom)
        {
            Attach = new List<BonusInfo>(attach);
            LogFrom = logFrom;
            return this;
        }

        public Mail SetAttach(BonusInfo attach, string logFrom)
        {
            return SetAttach(new[] { attach }, logFrom);
        }

        public Mail SetSendTime(long time)
        {
            SendTime = time;
            return this;
        }

        public static partial class Personal
        {
            public static Mail Create(string title, string content)
            {
                return new Mail { Title = title, Content = content };
            }
        }
    }

    /// <summary>
    /// The mailboxes, kept in memory by role guid.
    /// </summary>
    public static partial class MailComponentSystem
    {
        private static readonly Dictionary<long, List<Mail>> mailboxes = new Dictionary<long, List<Mail>>();

        public static void Post(Mail mail, long roleGuid)
        {
            if (mail.SendTime == 0)
                mail.SetSendTime(DateMgr.Game.Now);
            if (!mailboxes.TryGetValue(roleGuid, out List<Mail> mails))
                mailboxes[roleGuid] = mails = new List<Mail>();
            mails.Add(mail);
        }

        /// <summary>
        /// The mails posted to this role, oldest first (empty when none).
        /// </summary>
        public static IReadOnlyList<Mail> GetMails(long roleGuid)
        {
            return mailboxes.TryGetValue(roleGuid, out List<Mail> mails) ? mails : new List<Mail>();
        }
    }

    public partial class LocalizationConfig
    {
        public string Key { get; set; }

        public string Text { get; set; }
    }

    /// <summary>
    /// Localized texts, looked up by their string Key.
    /// </summary>
    public partial class LocalizationConfigCategory : ConfigCategory<LocalizationConfig>
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public static LocalizationConfigCategory Instance { get; private set; }

        /// <summary>
        /// Rows have no int id: they are numbered in file order and looked up by Key.
        /// </summary>
        protected override int KeyOf(LocalizationConfig row)
        {
            return rows.Count;
        }

        protected override void AfterLoad()
        {
            foreach (LocalizationConfig row in rows)
            {
                texts[row.Key] = row.Text;
            }
        }

        /// <summary>
        /// The key's text, or null when the table has none.
        /// </summary>
        internal string GetText(string key)
        {
            return texts.TryGetValue(key, out string text) ? text : null;
        }
    }
}
