/*
 * Stores save values as boxed objects under string keys. Each setter overwrites the value under
 * its key. Each query either converts the stored value to a number or casts it to DData or
 * List<DData>, yielding 0 or null when the key is missing.
 */
using System;
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// Key/value save data. A missing key reads as 0 or null.
    /// </summary>
    public partial class DData
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public DData()
        {
        }

        /// <summary>
        /// Alternating key, value pairs: new DData("ClassId", id, "num", 1).
        /// </summary>
        public DData(params object[] keyValues)
        {
            // The loop stops while a full pair remains, so an odd trailing key is ignored; a
            // repeated key keeps its last value.
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
            {
                Set((string) keyValues[i], keyValues[i + 1]);
            }
        }

        public int Count => values.Count;

        public int QueryInt(string key)
        {
            // Convert.ToInt32 throws when a stored long does not fit in an int.
            return values.TryGetValue(key, out object value) ? Convert.ToInt32(value) : 0;
        }

        public long QueryLong(string key)
        {
            return values.TryGetValue(key, out object value) ? Convert.ToInt64(value) : 0;
        }

        public DData QueryData(string key)
        {
            return values.GetValueOrDefault(key) as DData;
        }

        public List<DData> QueryDataList(string key)
        {
            return values.GetValueOrDefault(key) as List<DData>;
        }

        public void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public void Set(string key, object value)
        {
            values[key] = value;
        }
    }
}
