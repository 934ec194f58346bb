using System;
using System.Xml;
using Newtonsoft.Json;

namespace Valvavel.Utils.Client
{
    /// <summary>
    /// Reads and writes TimeSpan values as ISO 8601 durations, so one hour is written as "PT1H".
    /// </summary>
    public class IsoTimeSpanConverter : JsonConverter
    {
       
        /// <summary>
        /// Overrides the default behaviour of TimeSpan conversion 
        /// to serialize the values as an ISO 8601 Duration as used by OData
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value,JsonSerializer serializer)
        {

            var timeSpan = (TimeSpan)value;
            // XmlConvert yields the ISO 8601 duration form, for example 90 minutes becomes
            // "PT1H30M".
            var s = XmlConvert.ToString(timeSpan);
            serializer.Serialize(writer, s);
        }


        /// <summary>
        /// Overrides the default behaviour to read ISO 8601 duration strings into
        /// a TimeSpan value
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {

            // A JSON null is returned as null, which only a TimeSpan? target can hold.
            if (reader.TokenType == JsonToken.Null)
                return null;

            var strValue = serializer.Deserialize<string>(reader);

            // A zero "hh:mm:ss" value is mapped to zero directly instead of being parsed.
            if (strValue == "00:00:00")
                return new TimeSpan(0);

            
            
            TimeSpan value;
            // Plain "hh:mm:ss" text is tried first; only when that fails is the value read as an
            // ISO 8601 duration, which throws a FormatException on text that fits neither form.
            if(TimeSpan.TryParse(strValue, out value))
                return value;
            
            return XmlConvert.ToTimeSpan(strValue);
        }

        public override bool CanConvert(Type objectType)
        {
            // Nullable TimeSpan is matched too, so optional duration fields also use this
            // converter.
            return objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);
        }

       
    }
}
