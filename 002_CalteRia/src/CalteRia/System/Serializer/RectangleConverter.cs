/*
 * Converts XNA Rectangle values to and from a JSON string of X, Y, Width and Height separated by
 * single spaces; text that cannot be parsed is read back as Rectangle.Empty.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace CalteRia.System.Serializer
{
    public class RectangleConverter : JsonConverter, IStringConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Rectangle) == objectType;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var rec = (Rectangle)value;

            var format = "{0} {1} {2} {3}";
            // Rectangle(10, 20, 30, 40) is written as "10 20 30 40".
            var str = String.Format(format, rec.X, rec.Y, rec.Width, rec.Height);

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
                // Only spaces separate values, so "10,20,30,40" is a single token that fails
                // int.Parse and yields Rectangle.Empty, as does a string with fewer than four
                // parts.
                var splits = value.Split(' ');
                int x = int.Parse(splits[0]);
                int y = int.Parse(splits[1]);
                int width = int.Parse(splits[2]);
                int height = int.Parse(splits[3]);

                return new Rectangle(x, y, width, height);
            }
            catch (Exception ex)
            {
            }

            return Rectangle.Empty;
        }
    }
}
