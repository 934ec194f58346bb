/*
 * Describes a template theme made of light and dark logos, a background, settings, templates and
 * an ordered font list. Fonts are read from JSON through TemplateThemeFontListConverter. That
 * converter accepts either wrapper objects that have a Font property or bare Media objects. Bare
 * ones are wrapped with their array position as OrderIndex. The converter only reads, so writing
 * uses the serializer's default handling.
 */
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;

namespace AldeVel.Models
{
    public class TemplateTheme : Resource
    {
        public Media LightLogoImage { get; set; }
        public Media DarkLogoImage { get; set; }
        public Media Background { get; set; }
        public BaseSettings Settings { get; set; }
        public List<Media> Templates { get; set; }

        public bool IsDefaultTheme { get; set; } = false;

        /// <summary>
        /// Fonts starts as an empty list, but a JSON null replaces it with null through the
        /// converter.
        /// </summary>
        [Newtonsoft.Json.JsonConverterAttribute(typeof(TemplateThemeFontListConverter))]
        public List<TemplateThemeFont> Fonts { get; set; } = new();



        public TemplateTheme()
        {

        }
        public TemplateTheme(int id)
        {
            this.Id = id;
        }
    }

    /// <summary>
    /// TemplateThemeFont pairs a font Media with its sort position in a theme.
    /// </summary>
    public class TemplateThemeFont : Entity
    {
        public Media Font { get; set; }
        public int OrderIndex { get; set; }

        public TemplateThemeFont() { }
    }

    public class TemplateThemeFontListConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Because CanWrite is false, Newtonsoft serializes the list normally and does not call
        /// WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<TemplateThemeFont>);
        }

        public override object ReadJson(
            Newtonsoft.Json.JsonReader reader,
            Type objectType,
            object existingValue,
            Newtonsoft.Json.JsonSerializer serializer)
        {
                
            // A JSON null gives a null list, not an empty one.
            if (reader.TokenType == Newtonsoft.Json.JsonToken.Null)
                return null;

            // A value that is not a JSON array makes JArray.Load throw, which fails
            // deserialization.
            var array = Newtonsoft.Json.Linq.JArray.Load(reader);
            var list = new List<TemplateThemeFont>();

            for (int i = 0; i < array.Count; i++)
            {
                var token = array[i];

                // Entries that are not objects become null items, so later positions still match
                // the JSON array index.
                if (token is not Newtonsoft.Json.Linq.JObject obj)
                {
                    list.Add(null);
                    continue;
                }

                // A Font property, in any letter case, marks the wrapper shape, which deserializes
                // with its own OrderIndex (0 when absent).
                if (obj.Property("Font", StringComparison.OrdinalIgnoreCase) != null)
                {
                    list.Add(obj.ToObject<TemplateThemeFont>(serializer));
                }
                else
                {
                    // For [7, {"Id":3}], item 0 is null and item 1 wraps Media 3 with OrderIndex
                    // 1, because i counts every array entry.
                    list.Add(new TemplateThemeFont
                    {
                        Font = obj.ToObject<Media>(serializer),
                        OrderIndex = i
                    });
                }
            }

            return list;
        }
        public override void WriteJson(
            Newtonsoft.Json.JsonWriter writer,
            object value,
            Newtonsoft.Json.JsonSerializer serializer)
        {
            // This is unreachable through Newtonsoft while CanWrite returns false.
            throw new NotSupportedException();
        }
    }
}
