/*
 * Implements ISerializer with Json.NET. Serialization uses shared static settings that indent
 * output, omit null members and write enums as strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenroTix.Services
{
    internal class JsonNetSerializer : ISerializer
    {
        private static readonly JsonSerializerSettings SETTINGS = new JsonSerializerSettings()
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore
        };

        static JsonNetSerializer()
        {
            // The static constructor runs after the field initializer, so SETTINGS already exists
            // when the converter is added.
            SETTINGS.Converters.Add(new StringEnumConverter());
        }

        public T Deserialize<T>(string json)
        {
            // No settings are passed here, so reading uses JsonConvert's defaults rather than
            // SETTINGS.
            return JsonConvert.DeserializeObject<T>(json);
        }

        public string Serialize<T>(T value)
        {
            return JsonConvert.SerializeObject(value, SETTINGS);
        }
    }
}
