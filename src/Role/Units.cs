using System.Collections.Generic;
using System.Linq;

namespace ETModel
{
    public partial class UnitEns
    {
        public long IID { get; set; }

        /// <summary>A UnitType value.</summary>
        public int Type { get; set; }

        public int Level { get; set; }

        public int UnitId { get; set; }

        public int Quality { get; set; }

        public int LevelStep { get; set; }

        /// <summary>The kind of event unit (set on the role's SpecialUnit entries).</summary>
        public UnitEnsType EnsType { get; set; }

        public bool IsHero()
        {
            return Type == (int) UnitType.Hero;
        }

        public UnitConfig Config()
        {
            return UnitConfigCategory.Instance.Get(UnitId);
        }
    }

    /// <summary>A row of the unit table: columns Id, Quality, UnitJob, UnitRace, PieceId (its piece's item class).</summary>
    public partial class UnitConfig : IConfig
    {
        public int Id { get; set; }

        public UnitQuality Quality { get; set; }

        public UnitJob UnitJob { get; set; }

        public UnitRace UnitRace { get; set; }

        public int PieceId { get; set; }

        public UnitQuality GetUnitQuality()
        {
            return Quality;
        }
    }

    public partial class UnitConfigCategory : ConfigCategory<UnitConfig>
    {
        public static UnitConfigCategory Instance { get; private set; }
    }

    public partial class ItemHelper
    {
        /// <summary>The item class of the unit's piece, from the unit table.</summary>
        public int GetUnitPieceID(int unitId)
        {
            return UnitConfigCategory.Instance.Get(unitId).PieceId;
        }
    }

    /// <summary>The role's event units by IID.</summary>
    public partial class SpecialUnitContainer : Dictionary<long, UnitEns>
    {
        /// <summary>A new list of the event units of this kind.</summary>
        public List<UnitEns> GetUnitEnsList(UnitEnsType type)
        {
            return Values.Where(u => u.EnsType == type).ToList();
        }
    }

    /// <summary>The role's teams by team id (TeamConfig.GetTeam of a TeamType, or a RoleTeamConfig id).</summary>
    public partial class TeamContainer : Dictionary<int, TeamEns>
    {
        private readonly Role role;

        public TeamContainer(Role domain)
        {
            role = domain;
        }

        /// <summary>Makes an empty team with this id, replacing one that exists.</summary>
        public TeamEns Create(int teamId)
        {
            TeamEns team = new TeamEns(teamId.ToString(), role);
            this[teamId] = team;
            return team;
        }

        public void Drop(int teamId)
        {
            Remove(teamId);
        }
    }

    /// <summary>
    /// A line-up: which unit stands in which slot (IID2Slot), and the placed units by unit id (ID2Unit).
    /// </summary>
    public partial class TeamEns
    {
        public TeamEns(string index, Role domain)
        {
            Index = index;
            Domain = domain;
        }

        /// <summary>The team id as text.</summary>
        public string Index { get; }

        public Role Domain { get; }

        public int Shape { get; private set; }

        public Dictionary<long, int> IID2Slot { get; } = new Dictionary<long, int>();

        public Dictionary<int, UnitEns> ID2Unit { get; } = new Dictionary<int, UnitEns>();

        /// <summary>Places the unit in the slot, lifting whoever stood there and the unit from its old slot.</summary>
        public void UnitUp(int slot, UnitEns unit)
        {
            UnitDown(slot);
            if (IID2Slot.TryGetValue(unit.IID, out int old))
            {
                UnitDown(old);
            }

            IID2Slot[unit.IID] = slot;
            ID2Unit[unit.UnitId] = unit;
        }

        public void UnitDown(int slot)
        {
            long iid = IID2Slot.FirstOrDefault(p => p.Value == slot).Key;
            if (!IID2Slot.Remove(iid))
            {
                return;
            }

            int id = ID2Unit.FirstOrDefault(p => p.Value.IID == iid).Key;
            ID2Unit.Remove(id);
        }

        public void SetShape(int shape)
        {
            Shape = shape;
        }

        /// <summary>One {IID, Slot} per placed unit.</summary>
        public List<DData> GetSlotInfos()
        {
            return IID2Slot.Select(p => new DData("IID", p.Key, "Slot", p.Value)).ToList();
        }
    }
}
