/*
 * Converts Vector2, PropertyVector2, Vector3, Vector4 and AnglePair values to and from a JSON
 * string of their components separated by single spaces and formatted with Helpers.NumberFormat.
 * WriteJson picks the components by the value's runtime type, and FromString, shared by ReadJson
 * and IStringConverter callers, parses every token as a float before choosing a constructor by the
 * requested type. Vector2 is the fallback in both directions, and any parse failure returns
 * Vector2.Zero.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalteRia.System.Helper;
using CalteRia.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalteRia.System.Serializer
{
    public class VectorConverter : JsonConverter, IStringConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (typeof(Vector2) == objectType) || 
                (typeof(PropertyVector2) == objectType) ||
                (typeof(Vector3) == objectType) || 
                (typeof(Vector4) == objectType) || 
                (typeof(AnglePair) == objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            List<float> items = new List<float>();
            string str;
            // Vector2 has no test of its own and is handled by the final else branch; Vector3(1,
            // 2, 3) writes "1 2 3".
            if (typeof(PropertyVector2) == value.GetType())
            {
                var v = (PropertyVector2)value;
                items.Add(v.X);
                items.Add(v.Y);
            }
            else if (typeof(Vector3) == value.GetType())
            {
                var v = (Vector3)value;
                items.Add(v.X);
                items.Add(v.Y);
                items.Add(v.Z);
            }
            else if (typeof(Vector4) == value.GetType())
            {
                var v = (Vector4)value;
                items.Add(v.X);
                items.Add(v.Y);
                items.Add(v.Z);
                items.Add(v.W);
            }
            else if (typeof(AnglePair) == value.GetType())
            {
                var v = (AnglePair)value;
                // Direction comes first and Tilt second, the same order FromString passes to the
                // AnglePair constructor.
                items.Add(v.Direction);
                items.Add(v.Tilt);
            }
            else
            {
                var v = (Vector2)value;
                items.Add(v.X);
                items.Add(v.Y);
            }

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
                // Every token is parsed before the type is checked, so one bad token fails the
                // whole value; trimming commas accepts "1, 2" as well as "1 2", and tokens beyond
                // the type's count are ignored.
                var splits = value.Split(' ').Select(x => float.Parse(x.Trim(','), Helpers.NumberFormat)).ToArray();

                if (typeof(PropertyVector2) == objectType)
                    return new PropertyVector2 { X = splits[0], Y = splits[1] };

                if (objectType == typeof(Vector4))
                    return new Vector4(splits[0], splits[1], splits[2], splits[3]);

                if (objectType == typeof(Vector3))
                    return new Vector3(splits[0], splits[1], splits[2]);

                if (objectType == typeof(AnglePair))
                    return new AnglePair(splits[0], splits[1]);

                return new Vector2(splits[0], splits[1]);
            }
            catch (Exception ex)
            {
            }

            // Reached on any failure, whatever type was requested, so a failed Vector3 or
            // AnglePair read returns a Vector2.
            return Vector2.Zero;
        }
    }
}
