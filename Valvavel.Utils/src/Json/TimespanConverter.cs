/*
 * Lets Json.NET write TimeSpan and nullable TimeSpan values as their string form and parse them
 * back.
 */
using System;
using Newtonsoft.Json;

namespace Valvavel.Utils.Json
{
    public class TimespanConverter : JsonConverter
    {

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) { return null; }

            return TimeSpan.Parse(serializer.Deserialize<string>(reader));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            TimeSpan timeSpan = (TimeSpan)value;
            // Example: 90 minutes becomes "01:30:00", which TimeSpan.Parse turns back into the
            // same value, and a JSON null reads back as null.
            string timeSpanString = timeSpan.ToString();

            serializer.Serialize(writer, timeSpanString);
        }
    }
}
