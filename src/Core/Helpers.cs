using System;
using System.Collections.Generic;
using System.Numerics;

namespace ETModel
{
    /// <summary>
    /// Bits of an int mask; the bit index is the entry No.
    /// </summary>
    public static partial class BitsHelper
    {
        public static void SetBit(ref int value, int bit, bool flag)
        {
            value = flag ? value | (1 << bit) : value & ~(1 << bit);
        }

        public static bool CheckBit(int value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        public static int GetBitsCount(int value)
        {
            return BitOperations.PopCount((uint) value);
        }
    }

    /// <summary>
    /// Settles by elapsed time, from the last settle (Value seconds carried, at Time) up to now.
    /// </summary>
    public partial class TimeFactory
    {
        private readonly bool keepRest;

        /// <param name="carry">keep the seconds left over after the last whole unit in Value</param>
        public TimeFactory(int value, long time, bool carry)
        {
            Value = value;
            Time = time;
            keepRest = carry;
        }

        public int Value { get; private set; }

        public long Time { get; private set; }

        /// <summary>
        /// Counts the whole units in Value plus the seconds from Time to now and pays amount for
        /// each, at most max. Time moves to now and the left-over seconds stay in Value.
        /// Example: 150 s with Balance(60, 60, DayTime, now) returns 120 and carries 30.
        /// </summary>
        public int Balance(int unit, int amount, int max, long now)
        {
            long elapsed = Value + now - Time;
            long units = elapsed / unit;
            Time = now;
            Value = keepRest ? (int) (elapsed - units * unit) : 0;
            return (int) Math.Min(units * amount, max);
        }
    }

    /// <summary>
    /// One shared instance per T, created on first use.
    /// </summary>
    public partial class SingleComponent<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }

    public static partial class QualityHelper
    {
        public static bool IsQualityGreaterOrEqual(this int self, int other)
        {
            return self >= other;
        }
    }

    public static partial class DictionaryHelper
    {
        /// <summary>
        /// Adds value to the one under key, or inserts it.
        /// </summary>
        public static void AddValue(this Dictionary<int, int> self, int key, int value)
        {
            self[key] = self.GetValueOrDefault(key) + value;
        }
    }
}
