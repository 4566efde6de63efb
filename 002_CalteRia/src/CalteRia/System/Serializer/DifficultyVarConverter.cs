/*
 * Converts DifficultyInt and DifficultyFloat, each an easy, normal and hard triple, to and from
 * one space-separated JSON string. Both kinds are written through a float list formatted with
 * Helpers.NumberFormat, and FromString, shared by ReadJson and IStringConverter callers, parses
 * back according to the requested type and returns null when parsing fails.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalteRia.Game.Data;
using CalteRia.System.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;

namespace CalteRia.System.Serializer
{
    public class DifficultyVarConverter : JsonConverter, IStringConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (typeof(DifficultyInt) == objectType) || (typeof(DifficultyFloat) == objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Int values are widened to float here so one formatting path serves both types;
            // DifficultyInt(1, 2, 3) becomes "1 2 3".
            List<float> items = new List<float>();
            string str;
            if (typeof(DifficultyInt) == value.GetType())
            {
                var d = (DifficultyInt)value;
                items.Add(d.Easy);
                items.Add(d.Normal);
                items.Add(d.Hard);
            }
            else if (typeof(DifficultyFloat) == value.GetType())
            {
                var c = (DifficultyFloat)value;
                items.Add(c.Easy);
                items.Add(c.Normal);
                items.Add(c.Hard);
            }

            // Aggregate joins the numbers with single spaces and needs at least one item, which
            // each of the two accepted types supplies.
            str = items.Select(x => x.ToString(Helpers.NumberFormat)).Aggregate((q, w) => $"{q} {w}");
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
                if (objectType == typeof(DifficultyInt))
                {
                    // Trimming commas lets "1, 2, 3" parse like "1 2 3"; fewer than three numbers
                    // throws IndexOutOfRangeException, caught below, while numbers after the third
                    // are ignored.
                    var splits = value.Split(' ').Select(x => int.Parse(x.Trim(','), Helpers.NumberFormat)).ToArray();
                    return new DifficultyInt(splits[0], splits[1], splits[2]);
                }
                else if (objectType == typeof(DifficultyFloat))
                {
                    var splits = value.Split(' ').Select(x => float.Parse(x.Trim(','), Helpers.NumberFormat)).ToArray();
                    return new DifficultyFloat(splits[0], splits[1], splits[2]);
                }
                else
                    throw new NotImplementedException();
            }
            catch (Exception ex)
            {
            }

            return null;
        }
    }
}
