using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// One reward: an item class and its amount. Config rows hold lists of these.
    /// </summary>
    public partial class BonusInfo
    {
        public int ClassId { get; set; }

        public int Amount { get; set; }

        public static BonusInfo Build(int classId, int amount)
        {
            return new BonusInfo { ClassId = classId, Amount = amount };
        }

        public BonusInfo Clone()
        {
            return Build(ClassId, Amount);
        }
    }

    /// <summary>
    /// Reward accumulator: amounts of the same class are added up into one entry, in first-added order.
    /// </summary>
    public partial class BonusInfos
    {
        private readonly List<BonusInfo> list = new List<BonusInfo>();

        public bool IsEmpty => list.Count == 0;

        public static BonusInfos Create()
        {
            return new BonusInfos();
        }

        public void AddToClass(int classId, int amount)
        {
            BonusInfo bonus = list.Find(b => b.ClassId == classId);
            if (bonus != null)
                bonus.Amount += amount;
            else
                list.Add(BonusInfo.Build(classId, amount));
        }

        public void Add(List<BonusInfo> bonuses)
        {
            foreach (BonusInfo bonus in bonuses)
            {
                AddToClass(bonus.ClassId, bonus.Amount);
            }
        }

        /// <summary>
        /// Copies of the added-up rewards, so later adds do not change them.
        /// </summary>
        public List<BonusInfo> Export()
        {
            return list.ConvertAll(b => b.Clone());
        }

        public BonusInfo[] ToArray()
        {
            return Export().ToArray();
        }
    }
}
