using System;
using System.Collections.Generic;
using System.Linq;

namespace ETModel
{
    /// <summary>
    /// The shared random source.
    /// </summary>
    public partial class RandomX
    {
        public static RandomX I { get; } = new RandomX();

        /// <summary>
        /// A number in [0, max).
        /// </summary>
        public int Next(int max)
        {
            return Random.Shared.Next(max);
        }

        /// <summary>
        /// Shuffles the list in place.
        /// </summary>
        public void Disorder<T>(IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>
        /// count weighted picks with repetition: picked index -> times picked.
        /// </summary>
        public Dictionary<int, int> SelectMulti(IList<int> weights, int count)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            for (int i = 0; i < count; i++)
            {
                result.AddValue(Pick(weights), 1);
            }

            return result;
        }

        /// <summary>
        /// Appends count different items of source to result.
        /// </summary>
        public void SelectItems<T>(IList<T> source, int count, List<T> result)
        {
            foreach (int i in SelectNFromM(count, source.Count))
            {
                result.Add(source[i]);
            }
        }

        /// <summary>
        /// n different 0-based picks out of m, in random order.
        /// </summary>
        public int[] SelectNFromM(int n, int m)
        {
            int[] all = Enumerable.Range(0, m).ToArray();
            for (int i = 0; i < n; i++)
            {
                int j = i + Next(m - i);
                (all[i], all[j]) = (all[j], all[i]);
            }

            return all[..n];
        }

        /// <summary>
        /// One item picked by the weights getWeight(item, index) gives; an item of weight 0 is never
        /// picked, and with no weight at all the result is default.
        /// </summary>
        public T Select<T>(IList<T> list, Func<T, int, int> getWeight)
        {
            int index = Pick(list.Select(getWeight).ToArray());
            return index < 0 ? default : list[index];
        }

        /// <summary>
        /// A weighted index, or -1 when the weights add up to nothing.
        /// </summary>
        private int Pick(IList<int> weights)
        {
            int total = weights.Sum();
            if (total <= 0)
                return -1;
            int ticket = Next(total);
            for (int i = 0; i < weights.Count; i++)
            {
                ticket -= weights[i];
                if (ticket < 0)
                    return i;
            }

            return -1;
        }
    }
}
