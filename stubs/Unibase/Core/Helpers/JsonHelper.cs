using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): JSON through Newtonsoft.Json.</summary>
    public static class JsonHelper
    {
        /// <summary>A null value (a NULL column of a query's row) leaves the member at its default, as the
        /// platform's other reads of rows do.</summary>
        private static readonly JsonSerializerSettings Reading = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public static T DeserializeJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json, Reading);

        /// <summary>The object's JSON text (or the text itself) read as T.</summary>
        public static T DeserializeJson<T>(object json) =>
            JsonConvert.DeserializeObject<T>(json as string ?? JsonConvert.SerializeObject(json), Reading);

        public static string SerializeJson(this object obj) => JsonConvert.SerializeObject(obj);

        /// <summary>The JSON text read as T, as a finished task.</summary>
        public static System.Threading.Tasks.Task<T> Deserialize<T>(string json) =>
            System.Threading.Tasks.Task.FromResult(JsonConvert.DeserializeObject<T>(json));

        /// <summary>JSON text (or an object, through its JSON) read as the given type.</summary>
        /// <summary>As DeserializeJson(json, type), with the serializer's settings (null for the defaults).</summary>
        public static object DeserializeJson(object json, System.Type type, JsonSerializerSettings settings) =>
            JsonConvert.DeserializeObject(json as string ?? JsonConvert.SerializeObject(json), type, settings);

        /// <summary>The JSON text read as the type; an empty text (a query's answer with no rows) as an empty array.</summary>
        public static object DeserializeJson(object json, System.Type type) =>
            json as string == "" && type.IsArray ? System.Array.CreateInstance(type.GetElementType(), 0) : JsonConvert.DeserializeObject(json as string ?? JsonConvert.SerializeObject(json), type);

        /// <summary>A table's rows as column/value maps, ready to be serialized as a JSON array.</summary>
        public static System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> ToJson(System.Data.DataTable table) =>
            Unibase.Data.DataTableExtensions.ToJson(table);
    }
}
