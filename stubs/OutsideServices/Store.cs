using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: what the replacement services issue, kept by kind and key so that later
    /// calls answer it back. In memory; also in the JSON file the setting GALMELIO_SERVICES_STORE
    /// names, when set, so that it outlives a restart.</summary>
    public static class Store
    {
        private static readonly object Lock = new object();
        private static readonly string FilePath = Environment.GetEnvironmentVariable("GALMELIO_SERVICES_STORE");
        private static readonly Dictionary<string, Dictionary<string, JObject>> Kinds = Load();

        private static Dictionary<string, Dictionary<string, JObject>> Load()
        {
            if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
                return new Dictionary<string, Dictionary<string, JObject>>();
            return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, JObject>>>(File.ReadAllText(FilePath));
        }

        public static JObject Find(string kind, string key)
        {
            lock (Lock)
            {
                return key != null && Kinds.TryGetValue(kind, out var items) && items.TryGetValue(key, out var item) ? (JObject)item.DeepClone() : null;
            }
        }

        public static List<JObject> All(string kind)
        {
            lock (Lock)
            {
                return Kinds.TryGetValue(kind, out var items) ? items.Values.Select(i => (JObject)i.DeepClone()).ToList() : new List<JObject>();
            }
        }

        public static void Keep(string kind, string key, JObject item)
        {
            lock (Lock)
            {
                if (!Kinds.TryGetValue(kind, out var items))
                    Kinds[kind] = items = new Dictionary<string, JObject>();
                items[key] = (JObject)item.DeepClone();
                if (!string.IsNullOrEmpty(FilePath))
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(Kinds));
            }
        }

        /// <summary>The next number of a series (1, 2, ...), kept like the rest.</summary>
        public static long Next(string series)
        {
            lock (Lock)
            {
                var last = Find("series", series);
                long next = (last == null ? 0 : (long)last["value"]) + 1;
                Keep("series", series, new JObject { ["value"] = next });
                return next;
            }
        }
    }
}
