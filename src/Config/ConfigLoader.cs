using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace ETModel
{
    /// <summary>A config row with an integer key.</summary>
    public interface IConfig
    {
        int Id { get; }
    }

    /// <summary>One loaded table.</summary>
    public abstract class ConfigCategory
    {
        internal abstract Type DefaultRowType { get; }

        internal abstract void Load(Type rowType, JsonElement data, JsonSerializerOptions options);

        /// <summary>An int read from a row's extra columns ([JsonExtensionData]); 0 when the column is missing.</summary>
        internal static int QueryInt(Dictionary<string, JsonElement> columns, string key)
        {
            return columns != null && columns.TryGetValue(key, out JsonElement value) && value.ValueKind == JsonValueKind.Number ? value.GetInt32() : 0;
        }
    }

    /// <summary>
    /// A table of rows of type T, keyed by KeyOf (the row's Id, or its position in the file for a row without one).
    /// Keys and Values are in key order; when two rows share a key, Get finds the first.
    /// </summary>
    public class ConfigCategory<T> : ConfigCategory where T : class
    {
        private readonly SortedDictionary<int, T> dict = new SortedDictionary<int, T>();

        /// <summary>The rows in file order.</summary>
        protected readonly List<T> rows = new List<T>();

        internal override Type DefaultRowType => typeof(T);

        public IEnumerable<int> Keys => dict.Keys;

        public IEnumerable<T> Values => dict.Values;

        public int Count => dict.Count;

        public int MaxId => dict.Count == 0 ? 0 : dict.Keys.Last();

        public T Get(int id)
        {
            return dict.TryGetValue(id, out T row) ? row : null;
        }

        protected virtual int KeyOf(T row)
        {
            return row is IConfig config ? config.Id : rows.Count;
        }

        /// <summary>Runs once after all rows are read, to build a category's own indexes.</summary>
        protected virtual void AfterLoad()
        {
        }

        /// <summary>The rows grouped by a column, each list in file order.</summary>
        protected Dictionary<int, List<T>> GroupBy(Func<T, int> group)
        {
            return rows.GroupBy(group).ToDictionary(g => g.Key, g => g.ToList());
        }

        /// <summary>The rows grouped by a column, each group keyed (in key order, first row wins) by another.</summary>
        protected Dictionary<int, Dictionary<int, T>> GroupBy(Func<T, int> group, Func<T, int> key)
        {
            return rows.GroupBy(group).ToDictionary(g => g.Key, g => g.DistinctBy(key).OrderBy(key).ToDictionary(key));
        }

        /// <summary>The entry of an index, or null.</summary>
        protected static TV Find<TV>(Dictionary<int, TV> index, int key) where TV : class
        {
            return index.TryGetValue(key, out TV value) ? value : null;
        }

        internal override void Load(Type rowType, JsonElement data, JsonSerializerOptions options)
        {
            foreach (JsonElement element in data.EnumerateArray())
            {
                T row = (T) element.Deserialize(rowType, options);
                rows.Add(row);
                dict.TryAdd(KeyOf(row), row);
            }

            AfterLoad();
        }
    }

    /// <summary>
    /// Reads every *.json file of a folder; each file holds one table:
    /// { "Category": class name, "Row": row class (optional), "Name": name to register (optional, default the file name), "Rows": [ ... ] }.
    /// Row columns are the row class's property names. A category with a static Instance property becomes that
    /// singleton; every table is also registered by name (ConfigLoader.Get).
    /// A static class such as CommonConfig takes { "Category": "CommonConfig", "Values": { field: value, ... } }.
    /// </summary>
    public static class ConfigLoader
    {
        private static readonly Dictionary<string, ConfigCategory> tables = new Dictionary<string, ConfigCategory>();

        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        public static void Load(string directory)
        {
            foreach (string file in Directory.GetFiles(directory, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file));
                JsonElement root = doc.RootElement;
                Type categoryType = FindType(root.GetProperty("Category").GetString());
                if (categoryType.IsAbstract && categoryType.IsSealed)
                {
                    LoadStatic(categoryType, root.GetProperty("Values"));
                    continue;
                }

                ConfigCategory category = (ConfigCategory) Activator.CreateInstance(categoryType, true);
                Type rowType = root.TryGetProperty("Row", out JsonElement row) ? FindType(row.GetString()) : category.DefaultRowType;
                category.Load(rowType, root.GetProperty("Rows"), options);

                string name = root.TryGetProperty("Name", out JsonElement n) ? n.GetString() : Path.GetFileNameWithoutExtension(file);
                tables[name] = category;
                PropertyInfo instance = categoryType.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                instance?.GetSetMethod(true)?.Invoke(null, new object[] { category });
            }
        }

        /// <summary>The table registered under this name, or null.</summary>
        public static T Get<T>(string name) where T : class
        {
            return name != null && tables.TryGetValue(name, out ConfigCategory category) ? category as T : null;
        }

        private static void LoadStatic(Type type, JsonElement values)
        {
            foreach (JsonProperty property in values.EnumerateObject())
            {
                FieldInfo field = type.GetField(property.Name, BindingFlags.Public | BindingFlags.Static);
                field.SetValue(null, property.Value.Deserialize(field.FieldType, options));
            }
        }

        private static Type FindType(string name)
        {
            return typeof(ConfigLoader).Assembly.GetType("ETModel." + name, true);
        }
    }
}
