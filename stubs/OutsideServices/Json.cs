using System;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: reads a request's fields by name whatever their case, as the services do.</summary>
    public static class Json
    {
        public static JToken Get(JToken obj, string name)
        {
            return obj is JObject o ? o.GetValue(name, StringComparison.OrdinalIgnoreCase) : null;
        }

        public static string Text(JToken obj, string name)
        {
            var value = Get(obj, name);
            return value == null || value.Type == JTokenType.Null ? null : value.ToString();
        }

        public static decimal Number(JToken obj, string name)
        {
            return decimal.TryParse(Text(obj, name), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : 0;
        }
    }
}
