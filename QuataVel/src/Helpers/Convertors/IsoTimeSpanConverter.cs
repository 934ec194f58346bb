/*
 * Json.NET converter for TimeSpan and nullable TimeSpan. Writing emits the ISO 8601 duration text
 * from XmlConvert. Reading accepts a null token, the format TimeSpan.TryParse understands, or an
 * ISO duration.
 */
using System;
using System.Xml;
using Newtonsoft.Json;

namespace QuataVel.Helpers.Convertors
{
    public class IsoTimeSpanConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var timeSpanValue = XmlConvert.ToString((TimeSpan)value);
            serializer.Serialize(writer, timeSpanValue);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var timeSpanString = serializer.Deserialize<string>(reader);

            // "00:00:00" is taken as zero directly rather than handed to a parser
            if (timeSpanString == "00:00:00")
            {
                return new TimeSpan(0);
            }

            // TryParse is tried first: "01:30:00" gives 1 h 30 min. Text it rejects, such as
            // "PT1H30M", falls through to XmlConvert, which throws FormatException if the text
            // fits neither format.
            if (TimeSpan.TryParse(timeSpanString, out var parsed))
            {
                return parsed;
            }

            return XmlConvert.ToTimeSpan(timeSpanString);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeSpan) || objectType == typeof(Nullable<TimeSpan>);
        }

    }
}
