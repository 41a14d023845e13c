using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ETModel
{
    /// <summary>
    /// The player's game state, held in memory. The host builds it with new Role(guid) or an object
    /// initializer, and fills the parts (Daily, Profile, Records, Units, ...) through their setters.
    /// </summary>
    public partial class Role
    {
        /// <summary>Diamonds are this one item class.</summary>
        public const int DiamondClassId = 1002;

        private static long lastGuid;

        /// <summary>How many of each item class the role holds (AddItem, AddReward, DropItem).</summary>
        private readonly Dictionary<int, int> itemNums = new Dictionary<int, int>();

        public Role()
        {
            Themes = new ThemeContainer(this);
            Teams = new TeamContainer(this);
            GodFallInfo = new GodFallInfo(this);
        }

        public Role(long guid) : this()
        {
            Guid = guid;
        }

        public long Guid { get; set; }

        public int Level { get; set; }

        public int VipLevel { get; set; }

        public int TotalPassLevel { get; set; }

        public long MaxPower { get; set; }

        public long CreateTime { get; set; }

        /// <summary>The online connection; null while offline. new Player(role) sets it.</summary>
        public Player Player { get; set; }

        public ThemeContainer Themes { get; }

        public RoleDaily Daily { get; } = new RoleDaily();

        public ItemContainer Items { get; } = new ItemContainer();

        public RoleCharge Charge { get; } = new RoleCharge();

        /// <summary>The role's ordinary units by IID (event units are in SpecialUnit).</summary>
        public Dictionary<long, UnitEns> Units { get; } = new Dictionary<long, UnitEns>();

        public SpecialUnitContainer SpecialUnit { get; } = new SpecialUnitContainer();

        public TeamContainer Teams { get; }

        public GodFallInfo GodFallInfo { get; }

        public CampWarInfo CampWarInfo { get; } = new CampWarInfo();

        public RoleProfile Profile { get; } = new RoleProfile();

        public SecretMapInfo SecretMapInfo { get; } = new SecretMapInfo();

        public PowerChip PowerChip { get; } = new PowerChip();

        public Legion Legion { get; } = new Legion();

        public EngineTalentInfo EngineTalentInfo { get; } = new EngineTalentInfo();

        public ShapeContainer ShapeContainer { get; } = new ShapeContainer();

        public RoleFigure Figure { get; } = new RoleFigure();

        /// <summary>Lasting records by (type, arg), e.g. (VoidClash, bossId).</summary>
        public Dictionary<(RecordType, int), int> Records { get; } = new Dictionary<(RecordType, int), int>();

        /// <summary>Today's records by type.</summary>
        public Dictionary<RecordType, int> DailyRecords { get; } = new Dictionary<RecordType, int>();

        /// <summary>Today's daily-task progress by task id.</summary>
        public Dictionary<int, int> DailyTaskProgs { get; } = new Dictionary<int, int>();

        public Theme GetTheme(int id)
        {
            return Themes.Values.FirstOrDefault(t => t.ID == id);
        }

        public VoidClashBattle GetVoidClash()
        {
            return Themes.Values.OfType<VoidClashBattle>().FirstOrDefault();
        }

        public Theme GetThemeWelcomeBackMain()
        {
            return Themes.Values.OfType<ThemeWelcomeBack>().FirstOrDefault();
        }

        /// <summary>
        /// Gives the role amount of classId. magicType is only how the client shows it; the caller writes the item log.
        /// </summary>
        public void AddReward(int classId, int amount, int magicType)
        {
            itemNums[classId] = GetItemNum(classId) + amount;
        }

        /// <summary>A new id, unique in this process (items and units).</summary>
        public long BuildGUID()
        {
            return Interlocked.Increment(ref lastGuid);
        }

        public int GetItemNum(int classId)
        {
            return itemNums.GetValueOrDefault(classId);
        }

        /// <summary>Removes every item of the class, with its entities.</summary>
        public void DropItem(int classId, string logFrom)
        {
            int num = GetItemNum(classId);
            itemNums.Remove(classId);
            foreach (long guid in Items.Where(p => p.Value.ClassId == classId).Select(p => p.Key).ToList())
            {
                Items.Remove(guid);
            }

            LogUtil.LogItem(this, classId, 0, -num, logFrom);
        }

        public void AddItem(int classId, int amount, string logFrom, int magicType)
        {
            AddReward(classId, amount, magicType);
            LogUtil.LogItem(this, classId, GetItemNum(classId), amount, logFrom);
        }

        public bool CheckCost(int classId, int amount)
        {
            return GetItemNum(classId) >= amount;
        }

        /// <summary>Null when the role holds amount of classId, else the error key.</summary>
        public string CheckCostX(int classId, int amount)
        {
            return CheckCost(classId, amount) ? null : "NotEnough_Item";
        }

        public bool CheckDiamond(int amount)
        {
            return CheckCost(DiamondClassId, amount);
        }

        /// <summary>"Data_Error" when a reward's class is not in the item table, else null.</summary>
        public string CheckBonus(List<BonusInfo> bonuses)
        {
            return bonuses.Any(b => ItemConfigCategory.Instance.Get(b.ClassId) == null) ? "Data_Error" : null;
        }

        public int GetRecord(RecordType type, int arg = 0)
        {
            return Records.GetValueOrDefault((type, arg));
        }

        public int GetDailyRecord(RecordType type)
        {
            return DailyRecords.GetValueOrDefault(type);
        }

        public int GetDailyTaskProg(int id)
        {
            return DailyTaskProgs.GetValueOrDefault(id);
        }

        public bool IsInSeasonCard()
        {
            return Charge.SeasonCardEndTime > DateMgr.Game.Now;
        }

        public bool IsInMonthCard()
        {
            return Charge.MonthCardEndTime > DateMgr.Game.Now;
        }

        /// <summary>An ordinary or event unit of the role, or null.</summary>
        public UnitEns GetUnit(long iid)
        {
            return Units.GetValueOrDefault(iid) ?? SpecialUnit.GetValueOrDefault(iid);
        }

        /// <summary>
        /// Adds num event units (UnitEnsType.ThemeHero) of unitId with this unit type, level and quality;
        /// iid receives the new IID, or 0 when nothing was added (unitId not in the unit table, or num ≤ 0).
        /// </summary>
        public void AddSpecialUnit(ref long iid, int unitId, int num, string logFrom, int type, int level, int quality)
        {
            iid = 0;
            if (UnitConfigCategory.Instance.Get(unitId) == null)
            {
                return;
            }

            for (int i = 0; i < num; i++)
            {
                UnitEns unit = new UnitEns
                {
                    IID = BuildGUID(), UnitId = unitId, Type = type, Level = level, Quality = quality, EnsType = UnitEnsType.ThemeHero
                };
                SpecialUnit.Add(unit.IID, unit);
                iid = unit.IID;
            }
        }

        public void RemoveSpecialUnit(long iid, string logFrom)
        {
            SpecialUnit.Remove(iid);
        }

        public bool ExistTeam(TeamType type)
        {
            return Teams.ContainsKey(TeamConfig.GetTeam(type));
        }

        public TeamEns GetTeam(TeamType type)
        {
            return Teams.GetValueOrDefault(TeamConfig.GetTeam(type));
        }

        // One exploration tick yields the config's product: the role keeps no explore bonus.
        public int GetExploreOnceGold(int value)
        {
            return value;
        }

        public int GetExploreOnceExp(int value)
        {
            return value;
        }

        public int GetExploreOnceUnitExp(int value)
        {
            return value;
        }
    }
}
