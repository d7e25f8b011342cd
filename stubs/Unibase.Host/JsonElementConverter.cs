using System;
using System.Text.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Unibase.Host
{
    /// <summary>Stand-in (Unibase platform host): writes and reads a System.Text.Json element as the JSON it holds,
    /// for the Newtonsoft serializer (the host's answers and the code's JsonConvert calls).</summary>
    public class JsonElementConverter : JsonConverter<JsonElement>
    {
        public override void WriteJson(JsonWriter writer, JsonElement value, Newtonsoft.Json.JsonSerializer serializer) => writer.WriteRawValue(value.GetRawText());

        public override JsonElement ReadJson(JsonReader reader, Type objectType, JsonElement existingValue, bool hasExistingValue, Newtonsoft.Json.JsonSerializer serializer) =>
            JsonDocument.Parse(JToken.Load(reader).ToString(Formatting.None)).RootElement.Clone();
    }
}
