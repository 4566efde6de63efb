/*
 * Converts XNA Color values to and from one JSON string of four comma-separated channel numbers in
 * R, G, B, A order. ReadJson and the IStringConverter entry point FromString share the same
 * parsing, and text that cannot be parsed falls back to white.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;

namespace CalteRia.System.Serializer
{
    public class ColorConverter : JsonConverter, IStringConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Color) == objectType;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var color = (Color)value;

            // Placeholder {4} is the separator, so Color(255, 128, 0, 255) is written as "255,
            // 128, 0, 255".
            var format = "{0}{4} {1}{4} {2}{4} {3}";
            var str = String.Format(format, color.R, color.G, color.B, color.A, ",");

            writer.WriteValue(str);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return FromString(reader.Value.ToString(), objectType);
        }

        public object FromString(string value, Type objectType)
        {
            try
            {
                // Splitting on ',' leaves a leading space on later parts, which int.Parse accepts;
                // fewer than four parts or a non-number throws, is caught below and gives
                // Color.White.
                var splits = value.Split(',');
                int r = int.Parse(splits[0]);
                int g = int.Parse(splits[1]);
                int b = int.Parse(splits[2]);
                int a = int.Parse(splits[3]);

                return new Color(r, g, b, a);
            }
            catch (Exception ex)
            {
            }

            return Color.White;
        }
    }
}
