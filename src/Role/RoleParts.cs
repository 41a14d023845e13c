using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The role's online connection. new Player(role) attaches it to the role (Role.Player).
    /// </summary>
    public partial class Player
    {
        public Player(Role role)
        {
            Role = role;
            role.Player = this;
        }

        public Role Role { get; }

        public int Level => Role.Level;

        public bool IsLogined { get; set; }

        public bool IsConnected { get; set; }

        public RoleProfile Profile => Role.Profile;

        /// <summary>Unlocked feature kinds.</summary>
        public HashSet<int> Unlocks { get; } = new HashSet<int>();

        public void JoinAreaGodFall()
        {
            Role.GodFallInfo.joined = true;
        }

        public UnitEns GetUnit(long iid)
        {
            return Role.GetUnit(iid);
        }

        public bool IsUnlock(int unlockKind)
        {
            return Unlocks.Contains(unlockKind);
        }
    }

    public partial class RoleDaily
    {
        public int Day { get; set; }

        public int ServerDay { get; set; }

        public int Active { get; set; }
    }

    public partial class RoleProfile
    {
        public int LastActive { get; set; }

        public int TowerLevel { get; set; }

        public int BattleChapter { get; set; }

        public int BattleLevel { get; set; }

        /// <summary>Saved void-clash teams, one entry per boss id.</summary>
        public DData VoidClashTeam { get; set; }

        /// <summary>Save keys of the dresses the role owns.</summary>
        public HashSet<string> Dresses { get; } = new HashSet<string>();

        public bool ExercisePveBeginner { get; set; }

        public bool ExercisePveAdvance { get; set; }

        public bool ExercisePvpBeginner { get; set; }

        public bool ExercisePvpAdvance { get; set; }

        public bool GetHaveDress(string saveKey)
        {
            return Dresses.Contains(saveKey);
        }

        public bool IsExercisePveBeginnerFinish()
        {
            return ExercisePveBeginner;
        }

        public bool IsExercisePveAdvanceFinish()
        {
            return ExercisePveAdvance;
        }

        public bool IsExercisePvpBeginnerFinish()
        {
            return ExercisePvpBeginner;
        }

        public bool IsExercisePvpAdvanceFinish()
        {
            return ExercisePvpAdvance;
        }
    }

    /// <summary>
    /// Paid cards: each week card's deadline and last paid time by key (ThemeWeekCardConfig.DeadLine / Balance),
    /// and the season and month cards' end times.
    /// </summary>
    public partial class RoleCharge
    {
        public Dictionary<int, long> WeekCardDeadLines { get; } = new Dictionary<int, long>();

        public Dictionary<int, long> WeekCardBalances { get; } = new Dictionary<int, long>();

        public long SeasonCardEndTime { get; set; }

        public long MonthCardEndTime { get; set; }

        public long GetWeekCardDeadLine(int key)
        {
            return WeekCardDeadLines.GetValueOrDefault(key);
        }

        public long GetWeekCardBalance(int key)
        {
            return WeekCardBalances.GetValueOrDefault(key);
        }

        public void SetWeekCardBalance(int key, long time)
        {
            WeekCardBalances[key] = time;
        }
    }

    public partial class RoleFigure
    {
        public long LastOfflineTime { get; set; }
    }

    /// <summary>
    /// The role's god-fall state: joined through Player.JoinAreaGodFall, and the end-of-event reward waiting.
    /// </summary>
    public partial class GodFallInfo
    {
        private readonly Role role;

        internal bool joined;

        public GodFallInfo(Role domain)
        {
            role = domain;
        }

        /// <summary>The end-of-event reward waiting for the role; null once paid.</summary>
        public List<BonusInfo> ExpireBonus { get; set; }

        public bool IsJoin()
        {
            return joined;
        }

        public bool CanExpireBonus()
        {
            return joined && ExpireBonus?.Count > 0;
        }

        /// <summary>Pays the waiting reward into the role, once.</summary>
        public void TryDoExpireBonus()
        {
            if (!CanExpireBonus())
            {
                return;
            }

            foreach (BonusInfo bonus in ExpireBonus)
            {
                role.AddItem(bonus.ClassId, bonus.Amount, "神陨", 0);
            }

            ExpireBonus = null;
        }
    }

    /// <summary>
    /// The role's camp-war season: counters valid for the event whose StartTime equals Version, and its faction.
    /// </summary>
    public partial class CampWarInfo
    {
        public long Version { get; set; }

        public int AttackTokenUsed { get; set; }

        public int MoveTokenUsed { get; set; }

        public int AttackTimes { get; set; }

        public int ShopBuyTimes { get; set; }

        public int HonorGained { get; set; }

        public int OccupyCityCount { get; set; }

        /// <summary>The role's faction; 0 = none.</summary>
        public int Faction { get; set; }

        public void ClearSeasonData()
        {
            Version = 0;
            AttackTokenUsed = 0;
            MoveTokenUsed = 0;
            AttackTimes = 0;
            ShopBuyTimes = 0;
            HonorGained = 0;
            OccupyCityCount = 0;
        }

        public void RevokeFactionOnActivityEnd()
        {
            Faction = 0;
        }
    }

    /// <summary>Finish value by secret-map arg.</summary>
    public partial class SecretMapInfo : Dictionary<int, int>
    {
        public int GetFinishValue(int arg)
        {
            return TryGetValue(arg, out int value) ? value : 0;
        }
    }

    public partial class PowerChip
    {
        public int Level { get; set; }
    }

    public partial class Legion
    {
        public bool IsJoin { get; set; }
    }

    public partial class EngineTalentInfo
    {
        public int Level { get; set; }
    }

    /// <summary>The unlocked shapes by shape id.</summary>
    public partial class ShapeContainer : Dictionary<int, ShapeEns>
    {
        /// <summary>The shape, or null when it is not unlocked.</summary>
        public ShapeEns Get(int shape)
        {
            return TryGetValue(shape, out ShapeEns ens) ? ens : null;
        }
    }

    public partial class ShapeEns
    {
        public int Star { get; set; }
    }

    /// <summary>
    /// The role's item entities by guid: items that carry their own data, such as a week card's start day. The
    /// counts the role holds are kept by Role (AddItem, AddReward), so a card added here and granted with
    /// AddReward (AddWeekCard) counts once.
    /// </summary>
    public partial class ItemContainer : Dictionary<long, ItemEns>
    {
        /// <summary>Adds the entity described by data ("ClassId", "num").</summary>
        public ItemEns Add(long guid, DData data)
        {
            ItemEns item = new ItemEns { ClassId = data.QueryInt("ClassId"), Num = data.QueryInt("num") };
            Add(guid, item);
            return item;
        }
    }

    public partial class ItemEns
    {
        public int ClassId { get; internal set; }

        public int Num { get; internal set; }

        /// <summary>The day a week card started (Role.Daily.Day when added).</summary>
        public int WeekCardStartTime { get; private set; }

        public void SetWeekCardStartTime(int day)
        {
            WeekCardStartTime = day;
        }
    }
}
