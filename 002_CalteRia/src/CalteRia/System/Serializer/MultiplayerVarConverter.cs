/*
 * Converts MultiplayerInt and MultiplayerFloat to and from a space-separated JSON string holding
 * one number per entry of Values. Writing reads each entry through Get and formats it with
 * Helpers.NumberFormat; FromString, used by ReadJson and IStringConverter callers, parses every
 * token and hands the whole array to the matching constructor, giving null on any failure.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalteRia.Game.Data;
using CalteRia.System.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalteRia.System.Serializer
{
    public class MultiplayerVarConverter : JsonConverter, IStringConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (typeof(MultiplayerInt) == objectType) || (typeof(MultiplayerFloat) == objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            List<float> items = new List<float>();
            string str;
            if (typeof(MultiplayerInt) == value.GetType())
            {
                var mInt = (MultiplayerInt)value;

                // Get is called with indexes 1 through Values.Length, so the string holds exactly
                // as many numbers as Values has entries.
                for (var i = 1; i <= mInt.Values.Length; ++i)
                    items.Add(mInt.Get(i));
            }
            else if (typeof(MultiplayerFloat) == value.GetType())
            {
                var mFloat = (MultiplayerFloat)value;

                for (var i = 1; i <= mFloat.Values.Length; ++i)
                    items.Add(mFloat.Get(i));
            }

            // With an empty Values array, items is empty and Aggregate throws
            // InvalidOperationException.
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
                if (objectType == typeof(MultiplayerInt))
                {
                    // The token count is kept, so "2 4 6" becomes MultiplayerInt(new[] { 2, 4, 6
                    // }); an empty string splits into one empty token, which fails int.Parse and
                    // returns null.
                    var splits = value.Split(' ').Select(x => int.Parse(x.Trim(','), Helpers.NumberFormat)).ToArray();
                    return new MultiplayerInt(splits);
                }
                else if (objectType == typeof(MultiplayerFloat))
                {
                    var splits = value.Split(' ').Select(x => float.Parse(x.Trim(','), Helpers.NumberFormat)).ToArray();
                    return new MultiplayerFloat(splits);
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
